namespace Zennetia.GeoBase
{
	using System;
	using System.Threading;

	using Zennetia.GeoBase.Repositories;

	/// <summary>
	/// An object for storing asynchronous POI query results.
	/// </summary>
	public class PoiAsyncResult : IAsyncResult
	{
		private AsyncCallback m_callback;
		private object m_state;
		private AutoResetEvent m_handle;
		private bool m_completed;
		private BoundingBox m_bbox;
		private PoiType[] m_types;
		private string m_substring;

		private bool m_working;
		private Thread m_worker;
		private Repository m_repos;
		private Poi[] m_pendingResults;
		private object m_resultLock;

        internal PoiAsyncResult(AsyncCallback callback, object state)
		{
            m_callback = callback;
            m_state = state;
			m_handle = new AutoResetEvent( false );
			m_completed = false;
		}

		#region IAsyncResult Members

		/// <summary>
		/// Returns the state object supplied when the query was started.
		/// </summary>
		public object AsyncState
		{
			get { return m_state; }
		}

		/// <summary>
		/// Returns a <see cref="System.Threading.WaitHandle"/> which will be signalled whenever a new <see cref="Poi"/> is retrieved.
		/// </summary>
		public WaitHandle AsyncWaitHandle
		{
			get { return m_handle; }
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		public bool CompletedSynchronously
		{
			get { return false; }
		}

		/// <summary>
		/// Indicates if the search is complete.
		/// </summary>
		public bool IsCompleted
		{
			get { return m_completed; }
		}

		#endregion

		internal void BeginQuery(Zennetia.GeoBase.BoundingBox bbox, PoiType[] type, string nameSubstring)
		{
			m_bbox = bbox;
			m_types = type;
			m_substring = nameSubstring;

			m_working = true;
			m_pendingResults = null;
			m_resultLock = new object();

			m_repos = Repository.CurrentThreadRepository;
			m_worker = GBThread.CreateThread(ProcessQuery, Repository.CurrentRepositoryOrNull,
				"AsyncPoiQueryThread", ThreadPriority.BelowNormal);
			m_worker.Start();
		}

		/// <summary>
		/// Runs on the worker thread. The first query covers a square 1.5 km out from the centre,
		/// clipped to the requested box. Each later pass queries four strips around the area
		/// already searched, and the pass ends once every side has reached the box.
		/// </summary>
		private void ProcessQuery()
		{
			// The repository is per thread, so the worker has to take on the one captured from the
			// caller before it queries anything.
			Repository.CurrentThreadRepository = m_repos;

			BoundingBox fullBox = new BoundingBox();
			fullBox.Add(m_bbox.Center);
			fullBox.Inflate(MathUtil.ConvertUnits(1.5, DistanceUnit.KILOMETERS, DistanceUnit.DEGREES));

			BoxSides complete = fullBox.ClipWith(m_bbox);
			Poi[] pois = DataQuery.QueryPoi(fullBox, m_types, m_substring);
			AddResults(pois, complete == BoxSides.All);

			BoundingBox inner = fullBox;

			// Each ring adds this many coordinate units on every side, in the same integer units
			// as _x and _y.
			uint boxSize = 107200u;

			// Stops when the search is cancelled or when a batch has been marked last. IsCompleted
			// is the only exit once the box is covered.
			while (m_working && !IsCompleted)
			{
				// The four strips overlap at no point. The +1 and -1 offsets keep a shared edge
				// from being queried twice, and each strip owns one corner.
				BoundingBox top = new BoundingBox( LatLon.FromXY(
					inner.P1._x, inner.P2._y + 1 ), LatLon.FromXY(
					inner.P2._x + boxSize, inner.P2._y + boxSize ));

				BoundingBox right = new BoundingBox( LatLon.FromXY(
					inner.P2._x + 1, inner.P1._y - boxSize ), LatLon.FromXY(
					inner.P2._x + boxSize, inner.P2._y));

				BoundingBox bottom = new BoundingBox( LatLon.FromXY(
					inner.P1._x - boxSize, inner.P1._y - boxSize ), LatLon.FromXY(
					inner.P2._x, inner.P1._y - 1));

				BoundingBox left = new BoundingBox( LatLon.FromXY(
					inner.P1._x - boxSize, inner.P1._y ), LatLon.FromXY(
					inner.P1._x - 1, inner.P2._y + boxSize));

				complete = BoxSides.None;
				complete |= top.ClipWith(m_bbox);
				complete |= right.ClipWith(m_bbox);
				complete |= bottom.ClipWith(m_bbox);
				complete |= left.ClipWith(m_bbox);

				// Whether every side has reached the bounds
				bool isLastQuery = complete == BoxSides.All;

				// Once every side is clipped, the first non-empty strip in left, bottom, right,
				// top order is found. Its query carries the last flag, because QueryBox skips
				// empty strips.
				int lastBox = 0;
				BoundingBox[] boxes = { left, bottom, right, top };
                // Make the final query extend outside the m_bbox
                // This is because the first box is unclipped and this box is
                // the last to change in the spiral
				if ( isLastQuery )
				{
					for ( lastBox = 0; lastBox < boxes.Length; lastBox++ )
					{
						if ( !IsEmpty( boxes[lastBox] ) )
							break;
					}
				}
                // Check to see that we didn't make the immediate box complete whilst this box is empty
                if ( isLastQuery && lastBox == boxes.Length )
                {
                    // Every strip in the final ring is empty, so no query would carry the
                    // completion flag. An empty batch marked last ends the search.
                    AddResults( new Poi[0], true );
                }
                else
                {
				    QueryBox( top, isLastQuery && boxes[lastBox] == top );
				    QueryBox( right, isLastQuery && boxes[lastBox] == right );
				    QueryBox( bottom, isLastQuery && boxes[lastBox] == bottom );
				    QueryBox( left, isLastQuery && boxes[lastBox] == left );
                }
				// The next inner box spans from the bottom strip's lower-left corner to the top
				// strip's upper-right corner, which covers the whole ring just queried.
				inner = new BoundingBox( new LatLon[] { bottom.P1, top.P2 } );
			}
		}

		private bool IsEmpty( BoundingBox bb )
		{
			return bb.Width <= 0.0 || bb.Height <= 0.0;
		}

		private void QueryBox(BoundingBox A, bool isLastSet)
		{
			if ( !m_working )
				return;

			if ( A.Height > 0.0 && A.Width > 0.0 )
			{
				Poi[] pois = DataQuery.QueryPoi( A, m_types, m_substring );
				AddResults( pois, isLastSet );
			}
		}

		/// <summary>
		/// Appends to any batch the consumer has not collected yet, so results are never
		/// overwritten between reads. An empty array is kept only when nothing is pending. The
		/// callback runs outside the lock, on the worker thread.
		/// </summary>
		private void AddResults(Poi[] results, bool isLastSet)
		{
			if ( !m_working )
				return;

			lock ( m_resultLock )
			{
				if ( m_pendingResults == null )
					m_pendingResults = results;
				else if ( results.Length > 0 )
				{
					Poi[] allPois = new Poi[m_pendingResults.Length + results.Length];
					m_pendingResults.CopyTo( allPois, 0 );
					results.CopyTo( allPois, m_pendingResults.Length );
					m_pendingResults = allPois;
				}

				m_completed = isLastSet;

				m_handle.Set();
			}

			if ( m_callback != null )
				m_callback( this );
		}

		/// <summary>
		/// Blocks until a batch is signalled, then takes it and clears it. The result is null if
		/// the signal came with no pending array.
		/// </summary>
		internal Poi[] GetNextResult(out bool searchComplete)
		{
			m_handle.WaitOne();
			Poi[] rslt;
			lock ( m_resultLock )
			{
				rslt = m_pendingResults;
				m_pendingResults = null;
				searchComplete = IsCompleted;

				// After cancellation or completion the handle is set again, so later calls return
				// at once instead of waiting forever.
				if ( !m_working || searchComplete )
					m_handle.Set();
			}

			return rslt;
		}

		/// <summary>
		/// Clears the working flag and signals the handle so a waiting consumer wakes. The worker stops at its next check, so a query already
		/// running still finishes. Pass true to wait for the thread to exit.
		/// </summary>
		internal void CancelQuery(bool isSynchronous)
		{
			m_working = false;
			m_handle.Set();

			if ( isSynchronous )
				m_worker.Join();
		}
	}
}
