using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// Holds a street name split into five parts, each stored with any separator space kept, so
	/// FullName can rebuild the original text by plain concatenation.
	/// </summary>
	public class StreetNameInformation
	{
		public virtual string Prefix
		{
			get { return GetNameComponent(NameComponent.Prefix); }
			set { SetNameComponent(NameComponent.Prefix, value); }
		}

		public virtual string TypeBefore
		{
			get { return GetNameComponent(NameComponent.TypeBefore); }
			set { SetNameComponent(NameComponent.TypeBefore, value); }
		}

		public virtual string Basename
		{
			get { return GetNameComponent(NameComponent.Basename); }
			set { SetNameComponent(NameComponent.Basename, value); }
		}

		public virtual string TypeAfter
		{
			get { return GetNameComponent(NameComponent.TypeAfter); }
			set { SetNameComponent(NameComponent.TypeAfter, value); }
		}

		public virtual string Suffix
		{
			get { return GetNameComponent(NameComponent.Suffix); }
			set { SetNameComponent(NameComponent.Suffix, value); }
		}

		public virtual string FullName
		{
			get
			{
				// Components are joined with no extra separator because each stored value already
				// carries its own leading or trailing space.
				var components = new List<string>(
					ArrayUtils.ConvertAll(OrderedComponents, component => GetNameComponentWithSeparator(component)));
				return string.Join("", components.ToArray());
			}
		}

		public enum NameComponent
		{
			Basename = 0,
			Prefix = 1,
			TypeBefore = 2,
			TypeAfter = 3,
			Suffix = 4
		}

		/// <summary>
		/// Every component key is filled by the parameterless constructor, so lookups never miss
		/// for an instance built that way.
		/// </summary>
		protected Dictionary<NameComponent, string> NameComponents = new Dictionary<NameComponent, string>();

		/// <summary>
		/// Copies the raw values, separators included, so the copy joins back to the same FullName
		/// as the source.
		/// </summary>
		public StreetNameInformation(StreetNameInformation other)
		{
			foreach (var component in OrderedComponents)
			{
				SetNameComponentWithSeparator(component, other.GetNameComponentWithSeparator(component));
			}
		}

		public StreetNameInformation()
		{
			foreach (var component in OrderedComponents)
			{
				NameComponents[component] = String.Empty;
			}
		}

		/// <summary>
		/// Setting a non-empty label keeps the separator the old value had, so a component only
		/// gets its space back if it already had one. Empty labels are always accepted and clear
		/// the component, space included.
		/// </summary>
		internal virtual void SetNameComponent(NameComponent component, string label)
		{
			label = label.Trim();

			if (label != String.Empty)
			{
				var currentValue = NameComponents[component];
				// A component that is still empty has no separator to copy, so the raw setter must
				// be used first to put one in place.
				if (currentValue == String.Empty)
				{
					throw new ArgumentException("Use SetNamecomponentWithSeparator to set an empty NameComponent.");
				}

				if (ComponentTakesLeadingSpace(component) && currentValue.StartsWith(" "))
				{
					label = " " + label;
				}
				else if (ComponentTakesTrailingSpace(component) && currentValue.EndsWith(" "))
				{
					label = label + " ";
				}
			}

			NameComponents[component] = label;
		}

		[Unobfuscated]
		internal virtual void SetNameComponentWithSeparator(NameComponent component, string label)
		{
			NameComponents[component] = label;
		}

		/// <summary>
		/// Normalise the components, normalising is lossy, this will attempt to
		/// correct that
		/// </summary>
		/// <remarks>
		/// The design decision to create a copy was made because in order to preserve
		/// the separators we build a collection of actions. If we edited this info directly,
		/// strange effects would occur.
		/// </remarks>
		[Unobfuscated]
		internal StreetNameInformation GetNormalisedNameInfo(AutocompleteGeocoder.NormalizationLevel normLevel)
		{
			// Works on a copy because the separator fix-ups below read from this instance while
			// writing to the copy; editing in place would make later steps see earlier edits.
			var unNormalNameInfo = new StreetNameInformation(this);

			// You need two characters. TrieMatcher Indexes the trie by skipping separators, so query.Length needs to be >= 2
			// At this level we have the preceding or leading space
			var lossyChars = SeparatorsLostToNormalisation(normLevel);

			// Basename must be non-empty here, or indexing throws.
			var firstChar = GetNameComponentWithSeparator(NameComponent.Basename)[0];

			// The first character of the whole basename is a seperator
			if (lossyChars.Contains(firstChar))
			{
				// A separator that opens the basename is moved onto the nearest left-hand
				// component, TypeBefore first, then Prefix, so it survives normalising the
				// basename. For example, TypeBefore "rue" and basename " x" become "rue " and "
				// x".
				if (TypeBefore.Length > 0)
				{
					unNormalNameInfo.SetNameComponentWithSeparator(NameComponent.TypeBefore,
					                                               TypeBefore + firstChar);
				}
				else if (Prefix.Length > 0)
				{
					unNormalNameInfo.SetNameComponentWithSeparator(NameComponent.Prefix, Prefix + firstChar);
				}
			}

			// The last character of the whole basename is a separator
			var rawBasename = GetNameComponentWithSeparator(NameComponent.Basename);
			var lastChar = rawBasename[rawBasename.Length - 1];
			// Mirror of the step above: a separator that closes the basename goes onto the start
			// of TypeAfter, or Suffix if TypeAfter is empty.
			if (lossyChars.Contains(lastChar))
			{
				if (TypeAfter.Length > 0)
				{
					unNormalNameInfo.SetNameComponentWithSeparator(NameComponent.TypeAfter,
					                                               lastChar + TypeAfter);
				}
				else if (Suffix.Length > 0)
				{
					unNormalNameInfo.SetNameComponentWithSeparator(NameComponent.Suffix, lastChar + Suffix);
				}
			}

			foreach (var nameComponent in OrderedComponents)
			{
				// Normalize each component of the name individually. This ensures that we never merge over think name
				// fields. i.e. madison - ave comes from madison ave, the '-' is no representitive of the word seperator which
				// join types have. Hypothetically this should happen to prenames too.
				// Yeah its slow but is very correct in what it does which means
				// our normalised query term should run faster + go faster through ACGC LocationTRIE.

				var currComp = unNormalNameInfo.GetNameComponentWithSeparator(nameComponent);

				// Every component is normalised at the ACGCLocationTrie level whatever level was
				// passed; normLevel only chooses which separators get restored.
				var normalizedComponent = AutocompleteGeocoder.NormalizeQueryString(currComp,
				                                                                    AutocompleteGeocoder.
				                                                                    	NormalizationLevel.ACGCLocationTrie);

				// Empty components are left empty, so no lone space is added for a part that is
				// absent.
				if (currComp.Length > 0)
				{
					// Restores one space on the side this component joins its neighbour if
					// normalising could have dropped that character. Prefix and TypeBefore get it
					// trailing, TypeAfter and Suffix leading.
					if (ComponentTakesLeadingSpace(nameComponent))
					{
						if (lossyChars.Contains(currComp[0]))
						{
							normalizedComponent = " " + normalizedComponent;
						}
					}
					else if (ComponentTakesTrailingSpace(nameComponent))
					{
						if (lossyChars.Contains(currComp[currComp.Length - 1]))
						{
							normalizedComponent = normalizedComponent + " ";
						}
					}
				}

				unNormalNameInfo.SetNameComponentWithSeparator(nameComponent,
				                                               normalizedComponent);
			}

			return unNormalNameInfo;
		}


		/// <summary>
		/// What characters has this normalization level lost?
		/// </summary>
		private Set<char> SeparatorsLostToNormalisation(AutocompleteGeocoder.NormalizationLevel level)
		{
			var unNormalChars = new Set<char>();

			// The level is a flag set, so several separator groups can be lost at once.
			if ((level & AutocompleteGeocoder.NormalizationLevel.Whitespace) > 0)
			{
				unNormalChars.AddRange(new[] {' ', '\t', '\n'});
			}

			if ((level & AutocompleteGeocoder.NormalizationLevel.Separators) > 0)
			{
				unNormalChars.Add('-');
			}

			return unNormalChars;
		}

		/// <summary>
		/// Uses the trimmed values, so a name made only of separators counts as empty.
		/// </summary>
		internal bool IsEmpty
		{
			get
			{
				foreach (var nameComponent in OrderedComponents)
				{
					if (GetNameComponent(nameComponent).Length > 0)
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Unlike IsEmpty this checks raw values, so a component holding only a space counts as
		/// first. Falls back to Basename when all are empty.
		/// </summary>
		internal NameComponent FirstNameComponent
		{
			get
			{
				foreach (var nameComponent in OrderedComponents)
				{
					if (GetNameComponentWithSeparator(nameComponent).Length > 0)
					{
						return nameComponent;
					}
				}

				return NameComponent.Basename;
			}
		}

		/// <summary>
		/// Given an index in the full name, return the name.
		/// </summary>
		internal StreetNameInformation NameInfoFromIndex(int indexInName)
		{
			// Walks the components in order, summing their raw lengths including separators, to
			// find which one holds indexInName.
			int pos = 0;
			var returnValue = new StreetNameInformation(this);

			foreach (var component in OrderedComponents)
			{
				var compWithSep = GetNameComponentWithSeparator(component);

				// Strict less-than sends an index on a boundary to the later component, starting
				// it at offset zero. For example, Prefix "N " and index 2 give an empty Prefix and
				// the whole TypeBefore.
				if (pos + compWithSep.Length < indexInName)
				{
					pos += compWithSep.Length;
					returnValue.SetNameComponentWithSeparator(component, String.Empty);
				}
				else
				{
					var compIndex = (indexInName - pos);
					// Keeps the tail of the hit component; components after it stay as copied from
					// this instance.
					returnValue.SetNameComponentWithSeparator(component, compWithSep.Substring(compIndex));
					return returnValue;
				}
			}

			// An index past the end of the full name gives an empty name.
			return new StreetNameInformation();
		}

		/// <summary>
		/// Get a name component trimmed
		/// </summary>
		internal string GetNameComponent(NameComponent component)
		{
			return NameComponents[component].Trim();
		}

		/// <summary>
		/// Least surpring
		/// </summary>
		internal string GetNameComponentWithSeparator(NameComponent component)
		{
			return NameComponents[component];
		}

		/// <summary>
		/// Get the name information sans a given component.
		/// The input component is still included, but all future (right-hand) components are removed.
		/// </summary>
		internal StreetNameInformation GetNameInfoAfterComponent(NameComponent component)
		{
			// Clears components from the left, up to and including the given one, through the
			// trimming setter.
			var cloneOfSelf = new StreetNameInformation(this);

			foreach (var candidateComponent in OrderedComponents)
			{
				cloneOfSelf.SetNameComponent(candidateComponent, String.Empty);

				if (candidateComponent == component)
				{
					break;
				}
			}

			return cloneOfSelf;
		}

		/// <summary>
		/// Get the name information sans a given component.
		/// The input component is still included, but all past (left-hand) components are removed.
		/// </summary>
		internal StreetNameInformation GetNameInfoBeforeComponent(NameComponent component)
		{
			var cloneOfSelf = new StreetNameInformation(this);

			// Same as above but clears from the right end leftwards, up to and including the given
			// component.
			for (int i = OrderedComponents.Length - 1; i >= 0; i--)
			{
				cloneOfSelf.SetNameComponent(OrderedComponents[i], String.Empty);
				if (OrderedComponents[i] == component)
				{
					break;
				}
			}

			return cloneOfSelf;
		}

		/// <summary>
		/// Components can have different meanings based on position (suffix attached without space is suffix type, however type after attached without a space is also suffix type)
		/// This is configured by which rule is algorithmically appropriate
		/// </summary>
		/// <returns>If component generally takes a trailing space</returns>
		internal static bool ComponentTakesTrailingSpace(NameComponent component)
		{
			// Prefix and TypeBefore sit left of the basename, so any space between them goes after
			// the text.
			return component == NameComponent.Prefix || component == NameComponent.TypeBefore;
		}

		/// <summary>
		/// Components can have different meanings based on position (suffix attached without space is suffix type, however type after attached without a space is also suffix type)
		/// This is configured by which rule is algorithmically appropriate
		/// </summary>
		/// <returns>if component generally takes a leading space</returns>
		internal static bool ComponentTakesLeadingSpace(NameComponent component)
		{
			// TypeAfter and Suffix sit right of the basename, so any space goes before the text.
			return component == NameComponent.TypeAfter || component == NameComponent.Suffix;
		}

		public override bool Equals(object obj)
		{
			var cobj = obj as StreetNameInformation;

			if (cobj == null)
			{
				return false;
			}

			// Compares raw values ordinally, so names that differ only in separators are not
			// equal.
			foreach (var nameComponent in OrderedComponents)
			{
				if (
					!GetNameComponentWithSeparator(nameComponent).Equals(cobj.GetNameComponentWithSeparator(nameComponent),
					                                                     StringComparison.Ordinal))
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;

			foreach (var nameComponent in OrderedComponents)
			{
				// XOR of the raw component hashes matches Equals, which also uses raw values;
				// swapping the same string between two components gives the same hash.
				hash ^= GetNameComponentWithSeparator(nameComponent).GetHashCode();
			}

			return hash;
		}

		/// <summary>
		/// Left-to-right reading order, which differs from the enum's numeric order; every walk
		/// over the components relies on this order.
		/// </summary>
		protected static readonly NameComponent[] OrderedComponents = new[]
			{NameComponent.Prefix, NameComponent.TypeBefore, NameComponent.Basename, NameComponent.TypeAfter, NameComponent.Suffix};

	}

	/// <summary>
	/// Runs one worker thread that serves one search at a time and reruns it while SearchString
	/// keeps changing under it.
	/// </summary>
	internal class SearchThread<T> where T : IComparable
	{
		public delegate SearchResult SearchMethod(string searchString, List<T> results, int level);

		#region Thread and shared data Controls

		public int Level;

		private readonly Thread _searchThread;
		public AsyncSearch<T> CurrentAsyncSearch;

		private readonly SearchMethod _search;
		private readonly DrillDownGeoCoder _parent;

		/// <summary>
		/// Sentinel meaning no search is pending; it is compared by reference, never used as a real
		/// search.
		/// </summary>
		public readonly AsyncSearch<T> NoSearch = new AsyncSearch<T>();
		public readonly AsyncSearch<T> NoRegionSearch = new AsyncSearch<T>();

		public string SearchString = string.Empty;

		/// <summary>
		/// Auto reset so each Set wakes the loop once. ThreadWaiting is set only while the loop is
		/// blocked on it.
		/// </summary>
		public readonly AutoResetEvent SearchRequestEvent = new AutoResetEvent(false);
		public readonly ManualResetEvent ThreadWaiting = new ManualResetEvent(false);
		public readonly object CurrentSearchLock = new object();

		#endregion

		#region Thread data

		public readonly RequestContext CurrentRequest = new RequestContext();

		#endregion

		public SearchThread(DrillDownGeoCoder parent, SearchMethod search)
		{
			_search = search;
			CurrentAsyncSearch = NoSearch;
			_parent = parent;

			// Created with the current repository, or none, and not started until Start is called.
			_searchThread = GBThread.CreateThread(Loop, Repository.CurrentRepositoryOrNull,
			                                      string.Format("Drilldown Geocoder {0} Search Thread", typeof (T).Name),
			                                      ThreadPriority.Normal);
		}

		public void Start()
		{
			_searchThread.Start();
		}

		private void Loop()
		{
			var lastResults = string.Empty;

			while (_parent.AsyncSearchThreadRunning)
			{
				// If we've got a new search request...
				if (CurrentAsyncSearch != NoSearch)
				{
					// Make sure we don't lose the values...
					var waitHandle = (ManualResetEvent) CurrentAsyncSearch.AsyncWaitHandle;

					// If the last run used the current string, the results are final and the
					// request is dropped under the lock; otherwise the loop signals itself to run
					// again.
					if (lastResults == SearchString)
					{
						lock (CurrentSearchLock)
						{
							// We've got all the results we'll ever get
							CurrentAsyncSearch = NoSearch;
						}

						// Releases waiters on the request captured above, even if it has just been
						// replaced by NoSearch.
						waitHandle.Set();
					}
					else
					{
						// There's more work to be done
						SearchRequestEvent.Set();
					}
				}

				ThreadWaiting.Set();
				SearchRequestEvent.WaitOne();
				ThreadWaiting.Reset();

				// Checked straight after waking, so shutdown should set this flag before
				// signalling the event.
				if (_parent.IsShuttingDown)
				{
					// We're shutting down...
					break;
				}

				// We've been signaled for a search request? Mind you, it might not have been for us...
				if (CurrentAsyncSearch != NoSearch)
				{
					// Yup, it's for us...
					CurrentAsyncSearch.ResultsFound = new List<T>();

					if (CurrentAsyncSearch != NoSearch)
					{
						// Records which string this run uses so a change during the search can be
						// seen afterwards.
						lastResults = SearchString;

						CurrentAsyncSearch.IsCompleted = false;
						var result = _search(SearchString, CurrentAsyncSearch.ResultsFound, Level);
						CurrentAsyncSearch.Result = result;

						// If the search string changed...
						if (SearchString != lastResults)
						{
							// ...set the event to signify that we should start this whole thread thing again (ie... loop)
							SearchRequestEvent.Set();
						}

						// Unless we were cancelled, the search is complete and the results get sorted...
						if (result != SearchResult.SearchCancelled)
						{
							// Any result other than cancelled is treated as complete from here, so
							// it gets sorted and reported.
							result = SearchResult.FilteringComplete;

							// The request may have been cleared by another thread during the
							// search; its results are then dropped.
							if (CurrentAsyncSearch == NoSearch)
							{
								// We're cancelled anyway... move on...
								continue;
							}
							CurrentAsyncSearch.ResultsFound.Sort();
						}

						if (result == SearchResult.SearchCancelled ||
						    (CurrentAsyncSearch != NoSearch && CurrentAsyncSearch.IsCompleted == false))
						{
							// If we've got a valid result...
							// If we're filtering, we'll have a result at this point...
							if (CurrentAsyncSearch != NoSearch && result == SearchResult.FilteringComplete &&
							    CurrentAsyncSearch.IsCompleted == false)
							{
								// Marks the request complete before the checks below that decide
								// whether to signal it.
								OnSearchComplete();
								// Got 'em...
								if (CurrentAsyncSearch != NoSearch && SearchString == lastResults)
								{
									// Only if our results are valid!!!

									// Signal the event so the client can access the results...
									((ManualResetEvent) CurrentAsyncSearch.AsyncWaitHandle).Set();

									// Trigger a callback if one exists...
									var search = CurrentAsyncSearch.AsyncCallback;
									// The callback runs on the search thread and blocks the loop
									// until it returns.
									if (search != null)
									{
										// Sorry guys, you don't get a thread of your own...
										search.Invoke(CurrentAsyncSearch);
									}
								}
							}
						}
					}
				}
			}
		}

		public void OnSearchComplete()
		{
			if (CurrentAsyncSearch != NoSearch)
			{
				CurrentAsyncSearch.IsCompleted = true;
			}
		}

		/// <summary>
		/// The timeout is turned into whole milliseconds.
		/// </summary>
		public void Join(TimeSpan timeout)
		{
			_searchThread.Join((int)timeout.TotalMilliseconds);
		}
	}
}
