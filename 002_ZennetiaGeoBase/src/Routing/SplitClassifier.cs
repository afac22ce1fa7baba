#region Using

using System;
using System.Linq;
using Zennetia.GeoBase.Navigation;

#endregion

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Isolate the logic for splits from intersection classification
	/// </summary>
	internal class SplitClassifier
	{
		/// <summary>
		/// Perform classification based on 3 links with just 1 continuation
		/// </summary>
		/// <param name="intersectionDescription"></param>
		/// <returns></returns>
		public static bool Classify(IntersectionDescription intersectionDescription)
		{
			IntersectionAppearance inter = intersectionDescription.IntersectionAppearance;
			DirectionLink inbound = intersectionDescription.inbound;
			DirectionLink outbound = intersectionDescription.outbound;
			double leftAngle = intersectionDescription.MaxLeftTurnAngle;
			double straightAngle = intersectionDescription.TurnAngle;
			double rightAngle = intersectionDescription.MaxRightTurnAngle;
			bool takingThroughLink = intersectionDescription.descrVars.TakingThroughLink;

			// the other link we actually can take. otherLinks are those that we can't take
			StreetLink otherLink = intersectionDescription.OtherLinks[0];
			bool otherLinkCanBeTraversed = intersectionDescription.LinkCanBeTraversedFromHere(otherLink);
			// The link must be reachable from here and must also look like a road that can be
			// driven.
			otherLinkCanBeTraversed &= otherLink.Flags.DoesLookLikeTraversableRoad;

			// A change in multiple digitisation takes priority. It sets the intersection type
			// itself and returns false.
			if (MultiDigitChanging(intersectionDescription, otherLink, otherLinkCanBeTraversed))
			{
				HandleMultiDigitSplit(intersectionDescription, otherLinkCanBeTraversed);
				return false;
			}

			if (inbound.Flags.FRONTAGE && outbound.Flags.MANEUVER)
			{
				intersectionDescription.Type = IntersectionType.int_YSplit;
				return false;
			}

			// Angles are signed: negative is left and positive is right. A 5 degree dead band
			// keeps near-straight links from counting as sides.
			if (leftAngle < -5 && leftAngle < straightAngle)
			{
				if (SplitNeedsAnnouncing(takingThroughLink, leftAngle, TurnDirection.Left, intersectionDescription, otherLinkCanBeTraversed))
					intersectionDescription.TurnRight = true;
				else
					intersectionDescription.HasLeft = otherLinkCanBeTraversed;
			}

			if (rightAngle > 5 && rightAngle > straightAngle)
			{
				if (SplitNeedsAnnouncing(takingThroughLink, rightAngle, TurnDirection.Right, intersectionDescription, otherLinkCanBeTraversed))
					intersectionDescription.TurnLeft = true;
				else
					intersectionDescription.HasRight = otherLinkCanBeTraversed;
			}

			return true;

		}

		/// <summary>
		/// Handle where we have a single link, but it's actually split into multiple
		/// </summary>
		/// <param name="intersectionDescription"></param>
		/// <param name="canTakeOther"></param>
		private static void HandleMultiDigitSplit(IntersectionDescription intersectionDescription, bool canTakeOther)
		{
			DirectionLink inbound = intersectionDescription.inbound;
			DirectionLink outbound = intersectionDescription.outbound;
			double leftAngle = intersectionDescription.MaxLeftTurnAngle;
			double straightAngle = intersectionDescription.TurnAngle;
			double rightAngle = intersectionDescription.MaxRightTurnAngle;
			bool takingThroughLink = intersectionDescription.descrVars.TakingThroughLink;

			// the other link we actually can take. otherLinks are those that we can't take
			StreetLink otherLink = intersectionDescription.OtherLinks[0];

			var dir = TurnDirection.None;
			var maxTurn = 0d;
			// Left is preferred. Right is used only when there is no qualifying left.
			if (leftAngle < -5 && leftAngle < straightAngle)
			{
				dir = TurnDirection.Left;
				maxTurn = leftAngle;
			}
			else if (rightAngle > 5 && rightAngle > straightAngle)
			{
				dir = TurnDirection.Right;
				maxTurn = rightAngle;
			}

			// If neither side qualifies, dir is None (assumed 0), so maxTurn times dir is 0, which
			// passes both angle limits.
			if (SplitNeedsAnnouncing(takingThroughLink, maxTurn, dir, intersectionDescription, canTakeOther))
			{
				intersectionDescription.Type = IntersectionType.int_YSplit;
				return;
			}

			var iflags = inbound.Flags;

			// Check to see if we are entering an intersection somewhere along the creek bed
			if (iflags.INTERINTER == outbound.Flags.INTERINTER)
				intersectionDescription.Type = IntersectionType.int_Continue;
			else if (iflags.INTERINTER)
				intersectionDescription.Type = IntersectionType.int_IntersectionExit;
			else
				intersectionDescription.Type = IntersectionType.int_IntersectionEntry;

		}

		/// <summary>
		/// Check to see if multidigit changing
		/// </summary>
		/// <param name="intersectionDescription"></param>
		/// <param name="otherLink"></param>
		/// <param name="canTakeOther"></param>
		/// <returns></returns>
		private static bool MultiDigitChanging(IntersectionDescription intersectionDescription, StreetLink otherLink, bool canTakeOther)
		{
			var inbound = intersectionDescription.inbound;
			var outbound = intersectionDescription.outbound;
			bool otherLinksAllSameName = intersectionDescription.descrVars.OtherIntersectionLinksAllSameName;

			RouteFlag inboundFlag = inbound.Flags;
			RouteFlag outboundFlag = outbound.Flags;

			// When all three links are controlled access, the split is never treated as a
			// digitisation change.
			bool inContraAccess = inboundFlag.CONTRACC && outboundFlag.CONTRACC && otherLink.Flags.CONTRACC;
			bool multiDigitChanging = !inContraAccess && inboundFlag.MULTIDIGIT != outboundFlag.MULTIDIGIT &&
				inboundFlag.ROUNDABOUT == outboundFlag.ROUNDABOUT &&
				inboundFlag.MANEUVER == outboundFlag.MANEUVER &&
				inboundFlag.RAMP == outboundFlag.RAMP &&
				(inboundFlag.INTERINTER == outboundFlag.INTERINTER || otherLinksAllSameName) &&
				((outboundFlag.MULTIDIGIT && !canTakeOther)
				|| (!outboundFlag.MULTIDIGIT && canTakeOther));
			return multiDigitChanging;
		}

		/// <summary>
		/// Check to see if the "link names definitely changed" condition is met. This is a shared
		/// part of the probability stuff
		/// </summary>
		/// <param name="takingThroughLink"></param>
		/// <param name="maxTurn"></param>
		/// <param name="turnDirection"></param>
		/// <param name="interDescr"></param>
		/// <param name="canTakeOther"></param>
		/// <returns></returns>
		internal static bool SplitNeedsAnnouncing(bool takingThroughLink, double maxTurn, TurnDirection turnDirection, IntersectionDescription interDescr, bool canTakeOther)
		{
			bool hasOtherSameName = interDescr.HasOtherSameName;
			RouteFlag outboundFlags = interDescr.outbound.Flags;
			RouteFlag inboundFlags = interDescr.inbound.Flags;
			// Despite their names, both values are true when the speed categories are equal.
			var diffSpeedCatToInbound = inboundFlags.SPEED_CAT == outboundFlags.SPEED_CAT;
			bool diffSpeedCatToInboundMuch = outboundFlags.SPEED_CAT == interDescr.OtherLinks[0].Flags.SPEED_CAT;

			bool namesDefinitelyChanging = interDescr.ChangesName;
			bool canBeLenient = hasOtherSameName && diffSpeedCatToInboundMuch;
			// Multiplying by the direction sign turns a left angle positive. Example: a left of
			// -30 gives 30, which is within 40 but over 20. It is then announced only if we are
			// lenient, the name changes, or the speed category changes.
			return canTakeOther && !takingThroughLink && ((maxTurn * (int)turnDirection <= 40) && ((maxTurn * (int)turnDirection <= 20) || (canBeLenient || namesDefinitelyChanging) || !diffSpeedCatToInbound));
		}
	}

	#region ExamineConnections helpers
	/// <summary>
	/// Class is only used for route testing purposes
	/// </summary>
	internal static class ExamineConnectionsHelper
	{
		#region Uncertain extra 20 m connection test
		internal static bool OffStreetLinkExistsBetweenIntersections(Intersection i1, Intersection i2)
		{
			// The link is checked in both directions, because either intersection may own it.
			return (i1.HasLinkTo(i2) && i1.LinkTo(i2).LinkId == Intersection.Link.OffStreetLinkId) ||
				(i2.HasLinkTo(i1) && i2.LinkTo(i1).LinkId == Intersection.Link.OffStreetLinkId);
		}

		#endregion
	}

	#endregion
}
