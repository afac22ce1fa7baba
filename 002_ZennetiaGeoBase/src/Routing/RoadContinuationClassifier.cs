#region Using

using System;
using System.Linq;
using Zennetia.GeoBase.Navigation;

#endregion

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Class to classifie intersections where the link changes road name but it is essentially a continuation
	/// of the previous road. Examples include avenues that continue on the other side of an intersection or a
	/// highway off ramp
	/// </summary>
	internal class RoadContinuationClassifier
	{
		/// <summary>
		/// In degrees. Turns sharper than this are never treated as a candidate that makes the
		/// through link unclear.
		/// </summary>
		private const int TooSharpToConfuseWithThroughLink = 145;

		/// <summary>
		/// How a candidate link is treated when looking for the through link.
		/// </summary>
		enum CheckLink
		{
			Check,
			Ignore,
			/// <summary>
			/// Never chosen, but can still make the result uncertain and abort the selection.
			/// </summary>
			CanCheckAsUncertain
		}

		internal static DirectionsGenerator.IntersectionLink Classify(IntersectionDescription inter)
		{
			DirectionLink inbound = inter.inbound;
			var outbound = inter.outbound.SourceLink;

			inter.descrVars.TakingThroughLink = false;
			DirectionsGenerator.IntersectionLink result = null;

			// probably shouldn't extend motorways onto offstreet
			if (inbound.OffStreet && outbound.IsOffStreet) return null;

			// if on off street and looking at a real overlay, then look for a through link in the expected direction
			if (inter.Intersection is OverlayIntersection && outbound.IsOffStreet) return HandleAccessPath(inter);

			result = HandleFreeway(inter);
			if (result != null)
			{
				inter.descrVars.TakingThroughLink = true;
				return result;
			}

			// calc this info so that everything is sure
			var maxTurn = CheckLinkNamesAndGetMaxTurn(inter);
			result = SelectThroughLink(inter, maxTurn);
			// The flag is set only when the selected through link is the outbound link we actually
			// take.
			inter.descrVars.TakingThroughLink = result != null && result.StreetLink.linkid == outbound.Street && result.StreetLink.linkno == outbound.LinkNo;
			return result;
		}

		/// <summary>
		/// Given a list of links that may or may not be through links, select the one that looks
		/// like the most likely through link 
		/// </summary>
		/// <param name="inter"></param>
		/// <param name="maxTurn"></param>
		/// <returns></returns>
		private static DirectionsGenerator.IntersectionLink SelectThroughLink(IntersectionDescription inter, double maxTurn)
		{
			DirectionLink inbound = inter.inbound;
			// work out the max turn angle. ignore links that are actually the same as the inbound link.
			int nbLinksWithSameNameAsCurrent = inter.descrVars.LinksWithSameNameAsCurrent;
			int nbLinksWithSameNameAsNext = inter.descrVars.LinksWithSameNameAsNext;

			var inboundFlags = inbound.Flags;

			// Max allowable through link deviation
			uint maxTurnForThroughLink = (uint)(120 - (Math.Max((int)inboundFlags.FUNC_CLASS, 4) * 10));

			DirectionsGenerator.IntersectionLink result = null;
			int roadclass = GetRoadClass(inboundFlags);

			foreach (var nextLink in inter.descrVars.OtherIntersectionLinks)
			{
				// On an inner intersection link, the heading before it is used, so the short link
				// across the intersection does not skew the angle. A waypoint link is skipped
				// because its heading is not a road heading.
				double headingSoFar = (inboundFlags.INTERINTER && !(inbound.Prev is WayPointLink)) ? inbound.Prev.EndHeading : inbound.EndHeading;
				double turnAngle = MathUtil.HeadingDiff(headingSoFar, nextLink.Heading);

				var checkLink = ShouldCheckThisLink(nextLink, inbound, inter);
				if (checkLink == CheckLink.Ignore) continue;

				if (checkLink == CheckLink.CanCheckAsUncertain && ThroughLinkUncertain(turnAngle, nextLink.StreetLink, inbound))
					return null;
				if (checkLink == CheckLink.CanCheckAsUncertain) continue;

				var nextClass = GetRoadClass(nextLink.StreetLink.Flags);

				// Any reachable link of a lower class aborts the whole selection, not only this
				// link.
				if (nextClass < roadclass)
					return null; // unllikely to ever turn off onto a road that is a lesser class

				if (nextClass == roadclass)
				{
					DirectionsGenerator.IntersectionLink chosenLink = null;
					if (nbLinksWithSameNameAsCurrent == 0)
					{
						// With no same-name link, a candidate qualifies only when no link shares
						// the next road's name, or when it is one-way and not multiply digitised.
						if (nbLinksWithSameNameAsNext == 0 || (nextLink.StreetLink.Flags.DIR_TRAVEL != 'B' && !nextLink.StreetLink.Flags.MULTIDIGIT))
						{
							// A second qualifying link, or one that turns more than the allowed
							// deviation, makes the choice ambiguous, so no through link is
							// returned.
							if (result != null || Math.Abs(turnAngle) > maxTurnForThroughLink)
								return null;
							chosenLink = nextLink;
						}
					}
					else if (nbLinksWithSameNameAsCurrent == 1)
					{
						// The match is by substring: the candidate name only has to appear
						// somewhere inside the inbound name.
						foreach (var name in nextLink.StreetLink.Names)
							if (inbound.Name.IndexOf(name) != -1)
							{
								if (result != null || Math.Abs(turnAngle) > maxTurnForThroughLink)
									return null;
								chosenLink = nextLink;
								break;
							}
					}
					else if (nbLinksWithSameNameAsCurrent == 2 && inter.descrVars.OtherIntersectionLinks.Count == 2)
					{
						// With exactly two other links both sharing the name, this keeps the one
						// whose turn is below the sharpest turn at the junction. Two equal turns
						// both fail, and so does the sharpest.
						if (Math.Abs(turnAngle) < maxTurn)
						{
							if (result != null || Math.Abs(turnAngle) > maxTurnForThroughLink)
								return null;
							chosenLink = nextLink;
						}
					}

					if (chosenLink != null)
					{
						result = chosenLink;
						// A chosen link skips the uncertainty test below, so it cannot cancel
						// itself.
						continue;
					}
				}

				// things are inconclusive. if any of these things are true then we might
				// be able to say clearly which to resolve to, so we should do nothing
				if (ThroughLinkUncertain(turnAngle, nextLink.StreetLink, inbound))
					return null;
			}

			return result;
		}

		private static CheckLink ShouldCheckThisLink(DirectionsGenerator.IntersectionLink link, DirectionLink currentDirLink, IntersectionDescription interDesc)
		{
			var currentLink = currentDirLink.SourceLink;

			// Make sure we don't choose the same link as input
			if (link.StreetLink.linkid == currentLink.Street && link.StreetLink.linkno == currentLink.LinkNo)
				return CheckLink.Ignore;

			// Don't count any manuevers as possible through links
			if (link.StreetLink.Flags.MANEUVER)
				return CheckLink.Ignore;

			if (link.StreetLink.Flags.RAMP)
			{
				// Ramps count only from inside an intersection. There they can still make the
				// choice uncertain.
				if (!currentLink.Flags.INTERINTER)
					return CheckLink.Ignore;

				return CheckLink.CanCheckAsUncertain;
			}

			if (!interDesc.LinkCanBeTraversedFromHere(link.StreetLink))
			{
				// A multiply digitised link we cannot enter may be the other carriageway of the
				// same road, so it can still cause doubt.
				if (!link.StreetLink.Flags.MULTIDIGIT)
					return CheckLink.Ignore;

				return CheckLink.CanCheckAsUncertain;
			}

			return CheckLink.Check;
		}		

		/// <summary>
		/// Checks the link names for any matches between the links. Also works out how 
		/// many links have the same names in the direction of travel
		/// </summary>
		/// <param name="inter"></param>
		/// <returns></returns>
		private static double CheckLinkNamesAndGetMaxTurn(IntersectionDescription inter)
		{
			DirectionLink inbound = inter.inbound;
			var curLink = inbound.SourceLink;
			DirectionLink outbound = inter.outbound;
			Intersection.Link nextLink = outbound.SourceLink;

			// The counters are reset here because SelectThroughLink reads them right after this
			// call.
			inter.descrVars.LinksWithSameNameAsCurrent = 0;
			inter.descrVars.LinksWithSameNameAsNext = 0;
			double maxTurn = 0;

			// Work out the names of things, while I'm at it
			foreach (var link in inter.descrVars.OtherIntersectionLinks)
			{
				if (link.StreetLink.linkid == curLink.Street && link.StreetLink.linkno == curLink.LinkNo) continue;

				double headingSoFar = (curLink.Flags.INTERINTER && !(inbound.Prev is WayPointLink)) ? inbound.Prev.EndHeading : inbound.EndHeading;
				double turnAngle = MathUtil.HeadingDiff(headingSoFar, link.Heading);
				// This is to see if they cnan really be traversed, but I'd like to know max turn before this check
				maxTurn = (Math.Abs(turnAngle) > maxTurn) ? Math.Abs(turnAngle) : maxTurn;

				foreach (string name in link.StreetLink.Names)
					if (inbound.Name != null && inbound.Name.IndexOf(name) != -1)
					{
						inter.descrVars.LinksWithSameNameAsCurrent++;
						break;
					}

				foreach (string name in link.StreetLink.Names)
				{
					// The outbound link is not counted as sharing its own name.
					if (link.StreetLink.linkid == nextLink.Street && link.StreetLink.linkno == nextLink.LinkNo) continue;
					if (outbound.Name != null && outbound.Name.IndexOf(name) != -1)
					{
						inter.descrVars.LinksWithSameNameAsNext++;
						break;
					}
				}
			}

			return maxTurn;
		}

		/// <summary>
		/// Logic to determine some freeway related zips.
		/// </summary>
		/// <param name="inter"></param>
		/// <returns></returns>
		private static DirectionsGenerator.IntersectionLink HandleFreeway(IntersectionDescription inter)
		{
			DirectionLink inbound = inter.inbound;
			Intersection.Link currentLink = inter.outbound.SourceLink;

			// Zip along a controlled-access road when the only other link is a ramp that is not
			// controlled access. The outbound link is returned as the through link.
			if (inter.OtherLinks.Count == 1 && inbound.Flags.CONTRACC && currentLink.Flags.CONTRACC
				&& !inter.OtherLinks[0].Flags.CONTRACC && inter.OtherLinks[0].Flags.RAMP)
				foreach (var link in inter.descrVars.OtherIntersectionLinks)
					if (link.StreetLink.linkid == currentLink.Street && link.StreetLink.linkno == currentLink.LinkNo)
						return link;

			return null;
		}

		private static DirectionsGenerator.IntersectionLink HandleAccessPath(IntersectionDescription inter)
		{
			DirectionLink outbound = inter.outbound;
			Intersection.Link inboundLink = inter.inbound.SourceLink;
			DirectionsGenerator.IntersectionLink selectedThrough = null;

			// On an overlay that is not a real intersection, the through link is the inbound link
			// itself. Finding it twice is treated as ambiguous.
			if (!inter.Intersection.isRealIntersection)
			{
				foreach (var link in inter.descrVars.OtherIntersectionLinks)
				{
					// two links same street ID
					if (link.StreetLink.linkid == inboundLink.Street && link.StreetLink.linkno == inboundLink.LinkNo)
					{
						if (selectedThrough != null) return null;
						selectedThrough = link;
					}
				}
			}
			else
			{
				// multiple digitisation
				foreach (var link in inter.descrVars.OtherIntersectionLinks)
				{
					// two links same street ID and different heading
					if (link.StreetLink.linkid == inboundLink.Street && link.StreetLink.linkno != inboundLink.LinkNo && link.Heading != outbound.Heading)
					{
						if (selectedThrough != null) return null;
						selectedThrough = link;
					}
				}
			}

			return selectedThrough;
		}

		/// <summary>
		/// Performs threshold turn angle and road class checks to be sure things are unsure
		/// </summary>
		/// <param name="turnAngle"></param>
		/// <param name="potentialThroughLink"></param>
		/// <param name="currentLink"></param>
		/// <returns></returns>
		private static bool ThroughLinkUncertain(double turnAngle, StreetLink potentialThroughLink, DirectionLink currentLink)
		{
			// Uncertain only when the turn is not too sharp and the candidate is at most one
			// functional class below ours. It must also be a major class, be unnamed, follow an
			// unnamed road, or share a name with it.
			if (Math.Abs(turnAngle) <= TooSharpToConfuseWithThroughLink && potentialThroughLink.Flags.FUNC_CLASS <= (currentLink.Flags.FUNC_CLASS + 1))
				if (potentialThroughLink.Flags.FUNC_CLASS < 5 || potentialThroughLink.Names.Length == 0 || currentLink.DetailedStreetName.RawNamesArray.Length == 0 || ArrayUtils.Intersects(potentialThroughLink.Names, currentLink.DetailedStreetName.RawNamesArray))
					return true;

			return false;
		}

		private static int GetRoadClass(RouteFlag flags)
		{
			// Example: FUNC_CLASS 3 with ROUTE_TYPE '2' gives 32. A blank route type adds 9, so it
			// ranks after any digit.
			int roadclass = flags.FUNC_CLASS * 10;
			roadclass += flags.ROUTE_TYPE == ' ' ? 9 : flags.ROUTE_TYPE - '0';
			return roadclass;
		}

	}
}
