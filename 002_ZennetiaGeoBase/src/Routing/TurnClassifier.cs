using System;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Routing
{
	internal class TurnClassifier
	{
        internal const short minDetectableTurn = 11;
		internal const short MinAngleForOnlyTraversableRoad = 30;
        internal const short ObviousTurnDegrees = 30;

		/// <summary>
		/// The order matters: access-path handling may clear ThroughLink and end early, and a
		/// through link that is not taken decides left or right on its own before the left and
		/// right tests run. Left is tested first, so at most one side is set here.
		/// </summary>
		public static TurnClassification Classify( TurnContext turnContext )
		{
            var turning = new TurnClassification();
			turning.TurnLeft = turnContext.InitialLeft;
            turning.TurnRight = turnContext.InitialRight;
            var TakingThroughLink = turnContext.TakingThroughLink;
            var turnAngle = turnContext.TurnAngle;
            var currentLink = turnContext.CurrentLink;
            var nextLink = turnContext.NextLink;
            var intersectionAppearance = turnContext.InterApp;

            // XOR: exactly one of the two links is off street, meaning the route is joining or
            // leaving the street at an access path that is not a real intersection.
            bool joiningOrLeavingStreetOnNonRealInterAP =
                (nextLink.OffStreet ^ currentLink.OffStreet) &&
                OverlayIntersection.IsPartOfAccessPath( intersectionAppearance, nextLink, currentLink ) &&
                !intersectionAppearance.isRealIntersection();

            if( HandleAccessPath( turnContext, joiningOrLeavingStreetOnNonRealInterAP, turning, turnAngle ) )
                return turning; // we've already handled it!

            if( !TakingThroughLink && turnContext.ThroughLink != null )
            {
                HandleHavingThroughLinkThatWeArentTaking( turnContext, turning );
                return turning;
            }

            if (TryTurn( turnContext, TurnDirection.Left ))
            {
                HandleTurn( turnContext, TurnDirection.Left, turning);
            }
            else if (TryTurn( turnContext, TurnDirection.Right ))
            {
                HandleTurn( turnContext, TurnDirection.Right, turning);
            }
            return turning;
		}

        /// <summary>
        /// Left turns have negative angles. Negating the angle and minimum turn for Left lets a
        /// single set of positive thresholds serve both sides.
        /// </summary>
        private static bool TryTurn( TurnContext context, TurnDirection side) 
        {
            var taking_through_link = context.TakingThroughLink;
            var angle               = context.TurnAngle;
            var currentLink         = context.CurrentLink;
            var nextLink            = context.NextLink;
            var link_count          = context.LinkCount;
            var ia                  = context.InterApp;
    	    var changes_hist        = context.ChangesName;
    	    var hasStraightThrough  = context.HasStraightAhead;
            var min_turn            = context.MinTurn;
    	    var change_hwy          = context.ChangeHwy;
            var through_link        = context.ThroughLink;
            var id                  = context.IntersectionDescription;

            if (side == TurnDirection.Left) {
                angle   *= -1;
                min_turn *= -1;
            }

            if( !taking_through_link || through_link == null )
            {
                // "Make sure our turn is sufficiently large."
                if( angle > minDetectableTurn )
                {
                    var link = nextLink.SourceLink;

                    // Skips the case of staying on the same link up to an endpoint at a real
                    // intersection, which is only a pass through a shape point.
                    if( !nextLink.m_To.IsEndPoint() || link.LinkId != currentLink.LinkId || !ia.isRealIntersection())
                    {
                        // "Consider a turn if we enter a street with a different name or the link leaves an interchange or is a ramp,
                        // if the angle is large on a multi digit road, or if this isn't a straight through or is over 30 degrees"
                        if( changes_hist || link.Flags.INTERINTER || link.Flags.RAMP ||
                            angle > 135 && link.Flags.MULTIDIGIT ||
                            hasStraightThrough && !taking_through_link || angle > ObviousTurnDegrees && !taking_through_link)
                        {
                            // "Check if our turn is sufficiently large (doesn't round to zero)"

                            if( (Math.Round( angle, 3) != Math.Round( min_turn, 3) || min_turn > 28 || change_hwy) && link_count > 2 )
                            {
                                // "Check if there are any traversable roads / junctions we should turn onto in general"
                                if( id.NumberOfTraversableOtherLinks() > 0 || angle > MinAngleForOnlyTraversableRoad )
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gives a final yes or no for the side TryTurn accepted. The cases are tried in order, and
        /// the first one that applies returns.
        /// </summary>
        private static void HandleTurn( TurnContext turnContext, TurnDirection side, TurnClassification turning )
        {
            var taking_through_link = turnContext.TakingThroughLink;
            var angle               = turnContext.TurnAngle;
            var through_link        = turnContext.ThroughLink;
            var currentLink         = turnContext.CurrentLink.SourceLink;
            var nextLink            = turnContext.NextLink.SourceLink;
            var link_count          = turnContext.LinkCount;
            var changes_hist        = turnContext.ChangesName;
            var hasStraightThrough  = turnContext.HasStraightAhead;
            var change_hwy          = turnContext.ChangeHwy;
            var max_left            = turnContext.MaxLeft;
            var hasOtherSameName    = turnContext.HasOtherSameName;
            var MultiDigitToSingleDigitStreet = turnContext.MultiDigitToSingleDigitStreet;
            var max_right           = turnContext.MaxRight;

            double max_angle, min_angle;
            // Whisper is true only when both links are on street; off-street transitions skip the
            // large-angle and fallback cases.
            var whisper = !nextLink.IsOffStreet && !currentLink.IsOffStreet;

            // For Left, the max/min range is negated and swapped so it lines up with the negated
            // angle, mirroring the Right case.
            if (side == TurnDirection.Left) {
                angle   *= -1;
                max_angle = -max_left;
                min_angle = -max_right;
            } else {
                max_angle = max_right;
                min_angle = max_left;
            }

            // case 1: turn on a large angle onto a street with a different name
            if( angle >= 85.0 &&
                changes_hist &&
                whisper )
            {
                turning.Set( side, true );
                return;
            }

            // case 3: multi-digit at higher types
            if( link_count >= 4 )
            {
                // max_angle - angle > 1.0  gives same turn as if m/s to m/m link
                if( max_angle - angle > 1.0 && whisper
                    || !currentLink.Flags.MULTIDIGIT && nextLink.Flags.MULTIDIGIT
                    || currentLink.Flags.MULTIDIGIT && !nextLink.Flags.MULTIDIGIT
                    || currentLink.Flags.MULTIDIGIT && nextLink.Flags.INTERINTER )
                {
                    if( hasOtherSameName ||
                        hasStraightThrough )
                    {
                        turning.Set( side, true );
                        return;
                    }

                    // Integer division: for example, 4 links give a 45-degree threshold, 5 give 36
                    // and 6 give 30.
                    var maxTurnAngle = 180 / link_count;
                    if( MultiDigitToSingleDigitStreet )
                        angle /= 1.5;

                    if( Math.Abs( angle ) > maxTurnAngle )
                        turning.Set( side, true );
                    return;
                }
            }

            // multidigit at multidigit hwy with count = 3
            if( link_count == 3 )
            {
                // With three links, a turn that is not the extreme on its side, or a shallow turn
                // beside a sharp opposite link with nothing straight ahead, is suppressed.
                if( System.Math.Abs( angle - max_angle ) > 1.0 ||
                    angle < 35.0 && min_angle < -30.0 &&
                    !hasStraightThrough )
                {
                    turning.Set( side, false );
                    return;
                }
            }

            turning.Set( side, !taking_through_link && (change_hwy || null == through_link) && whisper );
        }

        private static void HandleHavingThroughLinkThatWeArentTaking( TurnContext turnContext, TurnClassification turning )
        {
            var turnAngle = turnContext.TurnAngle;
            var throughLink = turnContext.ThroughLink;
            var currentLink = turnContext.CurrentLink;

            // The side is chosen relative to the untaken through link's heading: a smaller angle
            // than the through link means left, otherwise right. Exactly one flag is set.
            double throughLinkHeadingDiff = MathUtil.HeadingDiff( currentLink.EndHeading, throughLink.Heading );
            if( turnAngle < throughLinkHeadingDiff )
            {
                turning.TurnLeft = true;
                turning.TurnRight = false;
            }
            else
            {
                turning.TurnRight = true;
                turning.TurnLeft = false;
            }
        }

        private static bool HandleAccessPath( TurnContext context, bool joiningOrLeavingStreetOnNonRealInterAP,
            TurnClassification turning, double turn )
        {
            // Access paths or pseudo overlays are not generally flagged as real intersections so we need to handle them explicitly
            // they get explicit special handling if they have no turn AND the previous intersection was not real:
            //
            //      a)-\     /-d
            //          \   /
            //           *-*
            //          /   \
            //      b)-/     \-c
            //
            //  (where a/b and c/d are mapped to access paths of intersection * but still considered altenate directions as links)
            //
            //  In this scenario we only generate access path instructions if a/c or b/d are the current and next links
            //
            // Alternatively if we're transitioning onto or off a link mapped to the access path of an intersection we always
            // generate an instruction
            //                                     
            //      a)-\     /-d                                 /-d   
            //          \   /            OR              a)-\ /   
            //           *-*                                 *===c
            //          /   \                                 \ 
            //      b)-/     \-c                              \-b             
            //

            var overlayIntersection = context.InterApp as OverlayIntersectionAppearance;
            // A simple turn at an overlay end clears the through link and name change on the
            // shared description, which changes the later steps and any other reader of it.
            if ( overlayIntersection != null && IsSimpleTurnAtEnd( context.InterApp ) )
            {
                context.ThroughLink = null;
                context.IntersectionDescription.ChangesName = false;
                return false;
            }

            var side = TurnDirection.Right;
            if( turn < 0 )
            {
                turn *= -1;
                side = TurnDirection.Left;
            }

            var APOffStreet = context.APOffStreet;

            if ( APOffStreet )
            {
                // Off-street access paths only announce turns over ObviousTurnDegrees (30), but
                // always stop further classification.
                if( turn > ObviousTurnDegrees )
                    turning.Set( side, true );

                return true;
            }

            if( joiningOrLeavingStreetOnNonRealInterAP ) // leaving the street
            {
                // Flagged as a name change only when the next link does not end at an endpoint.
                if ( !context.NextLink.m_To.IsEndPoint() )
                {
                    context.IntersectionDescription.ChangesName = true;
                }
                turning.Set( side, true );
                return true;
            }

            return false;
        }

        private static bool GetLeavingStreetOrJoiningStreetWithoutStop( DirectionLink nextLink, DirectionLink currentLink )
        {
            var nextIsOffStreet = nextLink.OffStreet;
            var currentIsOffStreet = currentLink.OffStreet;
            if( nextIsOffStreet ^ currentIsOffStreet )
            {
                if( nextIsOffStreet && !(nextLink.m_To is StopIntersectionAppearance) ) return true;
                if( currentIsOffStreet && !(currentLink.m_From is StopIntersectionAppearance) ) return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a non-real overlay appearance next to a stop: moving from off street to on
        /// street there, or the reverse, where the stop has a directions address or a matching
        /// street name.
        /// </summary>
        internal static bool IsSimpleTurnAtEnd( IntersectionAppearance overlayIntersection )
        {
            if( overlayIntersection.isRealIntersection() ) // don't want to directly return true for else below as we want the true 'real' apps to be implicit here
                return false;

            IntersectionAppearance currentIA = overlayIntersection;
            var realAP = currentIA.Route;
            var overlayInter = currentIA.Inter as OverlayIntersection;
            var nextInter = overlayInter.GetNextInter();
            if( realAP is StopIntersectionAppearance || nextInter is StopIntersection )
            {
                var underlyingCurrentTolinkIA = realAP.UnderlyingIntersectionLinkTo( currentIA );
                var inter_ll = overlayInter.LinkTo( nextInter );
                if( realAP is StopIntersectionAppearance && underlyingCurrentTolinkIA.IsOffStreet && !inter_ll.IsOffStreet )
                {
                    var stopred = realAP.Inter as StopIntersection;
                    if( stopred.DirectionsGenerationAddress != null)
                        return true;
                    return ( stopred.StreetNameMatch( overlayInter ) );
                }
                if( nextInter is StopIntersection && inter_ll.IsOffStreet && !underlyingCurrentTolinkIA.IsOffStreet )
                {
                    var stopred = nextInter as StopIntersection;
                    if( stopred.DirectionsGenerationAddress != null)
                        return true;
                    return ( stopred.StreetNameMatch( overlayInter ) );
                }
            }
            return false;
        }

        /// <summary>
        /// Combines flags with |=, so any rule that fires makes the result a U-turn and none can
        /// undo another.
        /// </summary>
        internal static bool IsUTurn(IntersectionDescription id, int link_count, double adjusted_turn)
        {
            bool ret = false;
            var from_link = id.outbound.SourceLink;
            var to_link = id.inbound.SourceLink;
            var realForTest = !from_link.IsOffStreet && !to_link.IsOffStreet;
            // use current and previous links as the overlay intersection may be using alternate
            // identifiers that do not match from the link
            if( OverlayIntersection.IsPartOfAccessPath( id.IntersectionAppearance, id.outbound, id.inbound ) )
            {
                ret |= from_link.LinkId == to_link.LinkId && !from_link.IsOffStreet && !to_link.IsOffStreet && 
                    Math.Abs( id.TurnAngle ) > 170;
            } 
            else
            {
                // A U-turn here when every other link plus the one taken accounts for all links at
                // the node, and both links are on street.
                ret |= ( id.OtherLinks.Count + 1 == link_count ) & realForTest;
            }

            // don't generate entry/exit U-turn between multi digit links if there are other same name links
            // or there truly isn't any other route
            if( from_link.Flags.MULTIDIGIT && to_link.Flags.MULTIDIGIT && !id.ChangesName & realForTest )
            {
                // hairy special case! Link  [A]<->[B]
                //                         [C]<^
                //                            v
                // Here i think its reasonable to expect the instructions to be:
                //    continue (along A/B)
                //    at the next left: you will see C/A, then turn left
                //    at the zero: you will see B/C, then turn left
                // so yeah. U turn! Ignore traversable test!
                if( link_count == 3 &&
                    id.OtherLinks.Count == 1 && !id.OtherLinks[0].Flags.MULTIDIGIT &&
                    id.LinkCanBeTraversedFromHere( id.OtherLinks[0] ) )
                {
                    // Multiplying by DrivingSide flips the sign so the same negative threshold
                    // means turning across traffic on either driving side. The thresholds are -90,
                    // -100 and -110 degrees depending on the case.
                    ret |= ( adjusted_turn*(int) id.DrivingSide ) < (-90);
                }
                // Source link and destination link are multi-digit, and present an
                // alternate route to continue on the original street. In this case
                // it is not appropriate to have a U-TURN at the zero intersection
                // when there is another cross-street link that can be traversed.
                //
                //   |C                 C|   
                // --|------A------------|----
                //   |B                 B|
                if( link_count > 3 && id.HasOtherSameName && !id.descrVars.OtherIntersectionLinksAllSameName )
                {
                    ret |= ( adjusted_turn * (int) id.DrivingSide ) < -100;
                }

                if( link_count >= 3 )
                {
                    ret |= ( adjusted_turn * (int)id.DrivingSide ) < -110;
                }

            }
            return ret;
        }

        /// <summary>
        /// Mostly live views onto IntersectionDescription; ThroughLink, LinkCount, ChangeHwy and
        /// APOffStreet are set by the caller and may be altered during classification.
        /// </summary>
        internal class TurnContext
        {
            public IntersectionDescription IntersectionDescription { get; set; }

            public bool TakingThroughLink { get { return IntersectionDescription.descrVars.TakingThroughLink;  } }
            public DirectionsGenerator.IntersectionLink ThroughLink { get; set; }
            public DirectionLink CurrentLink { get { return IntersectionDescription.inbound; } }
            public double TurnAngle { get { return IntersectionDescription.TurnAngle; } }
            public DirectionLink NextLink { get { return IntersectionDescription.outbound; } }
            public int LinkCount { get; set; }
            public IntersectionAppearance InterApp { get { return IntersectionDescription.IntersectionAppearance; } }
            public bool ChangesName { get { return IntersectionDescription.ChangesName; } }

            public bool HasStraightAhead { get { return IntersectionDescription.descrVars.HasStraightAhead; } }

            public double MinTurn { get { return IntersectionDescription.MinTurn; } }
            public bool ChangeHwy { get; set; }
            public double MaxLeft { get { return IntersectionDescription.MaxLeftTurnAngle; } }

            public bool HasOtherSameName { get { return IntersectionDescription.HasOtherSameName; } }

            public bool MultiDigitToSingleDigitStreet { get { return IntersectionDescription.MultiDigitToSingleDigitStreetLink; } }

            public double MaxRight { get { return IntersectionDescription.MaxRightTurnAngle; } }
            public bool APOffStreet { get; set; }
            public bool InitialRight { get { return IntersectionDescription.TurnRight; } }
            public bool InitialLeft { get { return IntersectionDescription.TurnLeft; } }
        }

        internal class TurnClassification
        {
            public bool TurnLeft;
            public bool TurnRight;

            /// <summary>
            /// Exchanges the two flags, so a left/right pair keeps its values but on the opposite
            /// sides.
            /// </summary>
            public void Swap()
            {
                var tmp = TurnLeft;
                TurnLeft = TurnRight;
                TurnRight = tmp;
            }

            /// <summary>
            /// Only the chosen side is written; the other flag keeps its earlier value.
            /// </summary>
            public void Set( TurnDirection side, bool val )
            {
                if( side == TurnDirection.Left )
                {
                    TurnLeft = val;
                } else if( side == TurnDirection.Right )
                {
                    TurnRight = val;
                }
            }
        }
    }
}
