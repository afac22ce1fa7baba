using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Routing
{

    /// <summary>
    /// Responsible for creating directions from a set of points, a set of movements and a few details about each movement.
    /// <remarks>
    /// Before using this class you must first load GBFS data where the directions could run over unless all data points
    /// lie within one source file.
    /// </remarks>
    /// </summary>
    public class DirectionsFactory
    {
        /// <summary>
        /// Constructs a DirectionsFactory for creating a Directions object from a set of connected geographic points.
        /// </summary>
        /// <param name="pts">The geographic points through which you would like directions to be created</param>
        public DirectionsFactory(LatLon[] pts)
        {
            // Fields are set before the point check, but a factory that throws here is never
            // returned.
            dirs = new Directions();
            routing = new NativeRouting();

            // At least two points are needed so that any path has a start and an end.
            if (pts.Length > 1)
            {
                _points = pts;
            }
            else
            {
                throw new DirectionsFactoryPointsException("DirectionsFactory requires at least 2 points");
            }

            // -1 lets the first movement start at index 0.
            prevEndIndex = -1;
        }

        internal LatLon[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        /// <summary>
        /// Adds a movement to description of the supplied geographic points.
        /// </summary>
        /// <param name="startIndex">The index of the start of the movement.</param>
        /// <param name="endIndex">The index of the end of the movement.</param>
        /// <param name="type">The type of the movement</param>
        /// <param name="info">Additional details about the movement</param>
        public void AddMovement(int startIndex, int endIndex, MovementType type, MovementInfo info)
        {
            AddMovement(startIndex, endIndex, type, null, info);
        }

        /// <summary>
        /// Adds a note to description of the supplied geographic points.
        /// </summary>
        /// <param name="noteLocationIndex">The index of the location at which the note should occur.</param>
        /// <param name="type">The type of the note</param>
        /// <param name="info">Additional details about the note</param>
        public void AddNote(int noteLocationIndex, NoteType type, MovementInfo info)
        {
            AddMovement(noteLocationIndex, noteLocationIndex, MovementType.None, type, info);
        }

        #region CRITICAL PRIVATE METHODS

        /// <summary>
        /// Finds a series of geographic points between the start and end of a movement and index into the overall series of points,
        /// constructs a movement of links from these points and adds the movement to the existing Directions.
        /// </summary>
        /// <param name="startIndex">The index of the start of the movement.</param>
        /// <param name="endIndex">The index of the end of the movement.</param>
        /// <param name="type">The type of the movement</param>
        /// <param name="noteType">The type of note if any</param>
        /// <param name="info">Additional details about the movement</param>
        private void AddMovement(int startIndex, int endIndex, MovementType type, NoteType? noteType, MovementInfo info)
        {

            if (startIndex < 0 || startIndex >= Points.Length)
            {
                throw new IndexOutOfRangeException("DirectionsFactory recieved turn-start-index of " + startIndex + ", out of range of Points[]");
            }

            if (endIndex < 0 || endIndex >= Points.Length)
            {
                throw new IndexOutOfRangeException("DirectionsFactory recieved turn-end-index of " + endIndex + ", out of range of Points[]");
            }

            // Until a departure has been added prevDesc is null, so the first movement must
            // include the Depart flag.
            if (prevDesc == null && !HasMovementType(type, MovementType.Depart))
            {
                throw new DirectionsFactoryMovementsException("The first movement added must have a MovementType of MovementType.Depart");
            }

            if (startIndex > endIndex)
            {
                throw new DirectionsFactoryPointsException("A movement's start index into the points array cannot be greater than the movement's end index.");
            }

            // Movements must be added in point order. A new movement may start at the previous end
            // index but not before it.
            if (startIndex < prevEndIndex)
            {
                throw new DirectionsFactoryPointsException("The current turn cannot lie within the previous turn.");
            }

            LatLon latLon = Points[startIndex];

            // A point that cannot be reverse geocoded is treated as outside the loaded map data,
            // and the movement is rejected.
            Address addr = GeoCoder.ReverseGeoCode(latLon);
            if (addr == null)
            {
                throw new DirectionsFactoryDataException("All added movements must be within a currently loaded Dalradex Connect GBFS file");
            }

            if (info == null)
            {
                info = new MovementInfo();
            }

            if (HasMovementType(type, MovementType.Depart))
            {
                DefineDepartureMovement(startIndex, type, info);
            }
            else
            {
                DefineNavigationMovement(startIndex, endIndex, type, noteType, info);
            }

            // This is recorded only after the movement is built successfully, so a movement that
            // throws does not move the ordering check forward.
            prevEndIndex = endIndex;
        }

        /// <summary>
        /// Constructs a movement that is not an initial departure.
        /// </summary>
        /// <param name="startIndex">The index of the start of this added movement.</param>
        /// <param name="endIndex">The index of the end of the movement.</param>
        /// <param name="type">The type of this added movement.</param>
        /// <param name="noteType">The type of this note if it is one.</param>
        /// <param name="info">The info for this turn.</param>
        private void DefineNavigationMovement(int startIndex, int endIndex, MovementType type, NoteType? noteType, MovementInfo info)
        {

            // exit link
            int outwardIndexAtExit;
            // The outbound link of the previous movement runs forward from the previous start
            // toward this start. It also sets prevOutboundEnd, which the inbound call below
            // depends on, so these two calls must stay in this order.
            LatLon[] outboundPoints = DefineLinkPoints(prevStartIndex, startIndex, true, out outwardIndexAtExit);
            outboundPoints = RemoveDuplicatePoints(outboundPoints);

            // The outbound link ends at an intersection placed on its last deduplicated point.
            IntersectionAppearance exit_interApp = CreateInterApp(outboundPoints[outboundPoints.Length - 1], prevDesc.IntersectionAppearance);

            prevDesc.outbound = CreateDirectionLink(
                prevDesc.IntersectionAppearance,
                exit_interApp,
                outboundPoints,
                prevInfo);

            prevDesc.ExitHeading = (float)prevDesc.outbound.StartHeading;
            dirs.AddLink(prevDesc.outbound);
            // The previous movement is completed here, after its outbound link and exit heading
            // have been set. CreateAndAddMovement reads prevDesc.outbound for the street name and
            // for distances.
            CreateAndAddMovement();

            // entrance link - reversed points
            LatLon[] inboundPoints = DefineLinkPoints(startIndex, prevStartIndex, false, out outwardIndexAtExit);
            inboundPoints = RemoveDuplicatePoints(inboundPoints);

            DirectionLink entranceRoute;
            IntersectionAppearance entrance_interApp;

            // If the inbound points start and end where the outbound points do, the same link
            // serves as the entrance and no extra intersection is added.
            if (outboundPoints[0] == inboundPoints[0] && outboundPoints[outboundPoints.Length - 1] == inboundPoints[inboundPoints.Length - 1])
            {
                entrance_interApp = prevDesc.outbound.m_To;
                entranceRoute = prevDesc.outbound;
            }
            else if (outboundPoints[outboundPoints.Length - 1] == inboundPoints[0])
            {
                IntersectionAppearance tempInterApp = prevDesc.outbound.m_To;
                entrance_interApp = CreateInterApp(Points[startIndex], tempInterApp);
                entranceRoute = CreateDirectionLink(
                                    tempInterApp,
                                    entrance_interApp,
                                    inboundPoints,
                                    prevInfo);

                dirs.AddLink(entranceRoute);
                IntersectionDescription tempID = CreateInterDesc(prevDesc, prevDesc.outbound.m_To, prevDesc.outbound, entranceRoute);

                Step(-1, tempID, info, type, noteType);

            }
            else
            {

                IntersectionAppearance tempInterApp1 = prevDesc.outbound.m_To;
                IntersectionAppearance tempInterApp2 = CreateInterApp(inboundPoints[0], tempInterApp1);


                LatLon[] joiningPoints = DefineJoiningLink(prevOutboundEnd, outwardIndexAtExit);
                joiningPoints = RemoveDuplicatePoints(joiningPoints);

                DirectionLink tempDL = CreateDirectionLink(
                        tempInterApp1,
                        tempInterApp2,
                        joiningPoints,
                        prevInfo);

                dirs.AddLink(tempDL);
                IntersectionDescription tempInterDesc1 = CreateInterDesc(prevDesc, tempInterApp1, prevDesc.outbound, tempDL);

                Step(-1, tempInterDesc1, info, type, noteType);

                entrance_interApp = CreateInterApp(Points[startIndex], tempInterApp2);
                entranceRoute = CreateDirectionLink(
                                tempInterApp2,
                                entrance_interApp,
                                inboundPoints,
                                prevInfo);

                dirs.AddLink(entranceRoute);
                IntersectionDescription tempInterDesc2 = CreateInterDesc(prevDesc, tempInterApp2, tempDL, entranceRoute);

                Step(-1, tempInterDesc2, info, type, noteType);
            }


            // This end-point description for the movement is built from the latest prevDesc, which
            // may be one of the intermediate descriptions recorded above.
            IntersectionDescription interEnd = dirs.CreateIntersectionDescriptionForDirections(prevDesc, entrance_interApp);
            interEnd.Type = IntersectionType.int_EndPoint;
            interEnd.loc = Points[startIndex];

            interEnd.inbound = entranceRoute;
            interEnd.EntryHeading = (float)interEnd.inbound.EndHeading;

            // An arrival gets an extra two-point link from its start point to its end point. Other
            // movements get their outbound link when the next movement is added.
            if (HasMovementType(type, MovementType.Arrive))
            {

                IntersectionAppearance tempApp = CreateInterApp(Points[endIndex], entrance_interApp);
                interEnd.outbound = CreateDirectionLink(entrance_interApp, tempApp, new LatLon[] { entrance_interApp.Location, tempApp.Location }, info);
                dirs.AddLink(interEnd.outbound);
            }


            // Only this call moves prevStartIndex forward, so the next movement's links start at
            // this movement's start index.
            Step(startIndex, interEnd, info, type, noteType);
        }

        /// <summary>
        /// Step shifts the running state back by one position. It saves the previous description
        /// and event as the previous-previous ones, then stores the current description, info, type
        /// and note type. A negative index keeps prevStartIndex as it was.
        /// </summary>
        private void Step(int currStartIndex, IntersectionDescription currDesc, MovementInfo currInfo, MovementType currType, NoteType? currNoteType)
        {
            if (currStartIndex > -1)
            {
                prevStartIndex = currStartIndex;
            }

            prevPrevDrivingEvent = prevDrivingEvent;
            prevPrevDesc = prevDesc;

            prevDesc = currDesc;
            prevInfo = currInfo;
            prevType = currType;
            prevNoteType = currNoteType;
        }

        /// <summary>
        /// Constructs an array of LanLon points for the joining link.
        /// </summary>
        /// <param name="startIndex">The start of the movement.</param>
        /// <param name="endIndex">The end of the movement.</param>
        /// <returns>An array of LatLon points.</returns>
        private LatLon[] DefineJoiningLink(int startIndex, int endIndex)
        {
            // Both ends are inclusive. A join from index 4 to index 9 copies 6 points.
            int linkLength = endIndex - startIndex + 1;
            LatLon[] points = new LatLon[linkLength];
            Array.Copy(Points, startIndex, points, 0, linkLength);

            return points;
        }

        /// <summary>
        /// Constructs an array of LanLon points for the direction link.
        /// </summary>
        /// <param name="onTurnIndex">The turn index of the route's outbound side.</param>
        /// <param name="otherTurnIndex">The turn index at the route's simplified intersection appearance.</param>
        /// <param name="outLink">Leaving the intersection appearance.</param>
        /// <param name="joinLinkEnd">THe end of the joining direction link, if one is needed.</param>
        /// <returns>An array of LatLon points.</returns>
        private LatLon[] DefineLinkPoints(int onTurnIndex, int otherTurnIndex, bool outLink, out int joinLinkEnd)
        {
            int linkDirection;
            if (outLink)
            {
                linkDirection = 1;
            }
            else
            {
                linkDirection = -1;
            }

            int outwardIndexAtExit = -1;
            // i is the index of the point at which the current movement has location enough for it to be considered a new link.
            bool more = true;
            // The walk runs from onTurnIndex toward otherTurnIndex, one index at a time, in the
            // direction given by linkDirection. It stops when it reaches a point equal to the one
            // at otherTurnIndex, or once i moves outside the range between the two indices.
            for(int i = onTurnIndex; more; i += linkDirection )
            {
                LatLon latLon = Points[i];

                if (latLon == Points[otherTurnIndex])
                {
                    // if the LatLon objects are equal...
                    break;
                }

                double dist = Points[onTurnIndex].DistanceTo(latLon, DistanceUnit.METERS);
                // This records the first index more than 100 m from the start point as the outward
                // extent. It keeps the first such index only, and stays -1 if no point on the walk
                // is that far.
                if (outwardIndexAtExit == -1 && dist > 100.0)
                {

                    // find most outward extent of movement or start of next movement
                    outwardIndexAtExit = i;
                }

                // This check runs after i has been used, so the loop can do one more pass with i
                // one step beyond the range. That works only while that index still lies inside
                // Points.
                more = i >= Math.Min(onTurnIndex, otherTurnIndex) && i <= Math.Max(onTurnIndex, otherTurnIndex);
            }
            joinLinkEnd = -1;
            int pathBegin;
            int pathEnd;

	        // outer link 
	        if (outLink)
	        {
		        if (outwardIndexAtExit != -1)
                {
                    pathBegin = onTurnIndex;
                    pathEnd = prevOutboundEnd = outwardIndexAtExit;
		        }
		        else
		        {
                    pathBegin = onTurnIndex;
                    pathEnd = prevOutboundEnd = otherTurnIndex;
		        }
	        }

            //inner link
            else
            {
                //Both links are on the same spot. IE no through movement.
                if (Points[prevOutboundEnd] == Points[onTurnIndex])
                {
                    pathBegin = otherTurnIndex;
                    pathEnd = onTurnIndex;
                }
                else
                {

                    //A real turn has been made in which the inner link is fractionally offset from th outer link
                    if (outwardIndexAtExit != -1)
                    {
                        // The inbound link starts at whichever of the outbound end and the outward
                        // extent is later in the point order, so the two links do not overlap.
                        // When the outward extent wins, joinLinkEnd reports it so that a joining
                        // link can be built.
                        if (prevOutboundEnd >= outwardIndexAtExit)
                        {
                            pathBegin = prevOutboundEnd;
                            pathEnd = onTurnIndex;
                        }
                        else
                        {
                            pathBegin = joinLinkEnd = outwardIndexAtExit;
                            pathEnd = onTurnIndex;
                        }
                    }
                    else
                    {
                        pathBegin = prevOutboundEnd;
		                pathEnd = onTurnIndex;
                    }
                }
            }

            // Both ends are inclusive. A path from index 3 to index 7 copies 5 points. This relies
            // on pathBegin being no greater than pathEnd.
            int linkLength = pathEnd - pathBegin + 1;
            LatLon[] points = new LatLon[linkLength];
            Array.Copy(Points, pathBegin, points, 0, linkLength);

            return points;
        }

        /// <summary>
        /// Compares a mask of MovementTypes with the supplied MovementType.
        /// </summary>
        /// <param name="mask">THe mask of MovementTypes to compare.</param>
        /// <param name="comparison">The MovementType with which to compare the mask.</param>
        /// <returns></returns>
        private bool HasMovementType(MovementType mask, MovementType comparison)
        {
            // Movement types are combined as flags. This is true when the mask shares any bit with
            // the comparison, so a type that combines Turn with Left matches both.
            return ((mask & comparison) != 0);
        }

        /// <summary>
        /// Creates a new array of LatLon objects which removes any adjacent duplicates.
        /// </summary>
        /// <param name="points">The array of points to dedupe.</param>
        /// <returns>The deduped array of points.</returns>
        private LatLon[] RemoveDuplicatePoints(LatLon[] points)
        {
            List<LatLon> newPoints = new List<LatLon>();

            // Only neighbouring duplicates are removed. A point that appears again later in the
            // array is kept.
            LatLon prevLatLon = LatLon.Empty;

            foreach (LatLon latLon in points)
            {
                if (latLon != prevLatLon)
                {
                    newPoints.Add(latLon);
                }
                prevLatLon = latLon;
            }

            return newPoints.ToArray();
        }

        #endregion

        #region HELPER PRIVATE METHODS

        /// <summary>
        /// Returns a fully-formed Intersection Description from the supplied parameters.
        /// </summary>
        /// <param name="prev">The previous Intersection Description.</param>
        /// <param name="interApp">The Intersection Appearance.</param>
        /// <param name="inbound">THe inbound Direction Link.</param>
        /// <param name="outbound">The outbound Direction Link.</param>
        /// <returns>The new instance of an Intersection Description.</returns>
        private IntersectionDescription CreateInterDesc(IntersectionDescription prev, IntersectionAppearance interApp, DirectionLink inbound, DirectionLink outbound)
        {
            IntersectionDescription iDesc = dirs.CreateIntersectionDescriptionForDirections(prev, interApp);
            iDesc.Type |= IntersectionType.int_EndPoint;
            iDesc.loc = interApp.Location;

            iDesc.inbound = inbound;
            iDesc.outbound = outbound;
            if (inbound != null)
            {
                iDesc.EntryHeading = (float)inbound.EndHeading;
            }
            if (outbound != null)
            {
                iDesc.ExitHeading = (float)outbound.StartHeading;
            }

            return iDesc;
        }

        /// <summary>
        /// Constructs a new instance of and Intersection Appearance.
        /// </summary>
        /// <param name="location">The location for the Intersection.</param>
        /// <param name="route">The Intersection Appearance to associate as the route, or null.</param>
        /// <returns>The new instance of an Intersection Appearance.</returns>
        private IntersectionAppearance CreateInterApp( LatLon location, IntersectionAppearance route)
        {
            Intersection inter = new StopIntersection();
            inter.routing = routing;

            IntersectionAppearance ia = IntersectionAppearance.ConstructIntersectionAppearance(location, inter, routing);
            ia.route = route;
            return ia;
        }

        /// <summary>
        /// Constructs a new instance of a WayPoint Direction Link.
        /// </summary>
        /// <param name="interApp">The Intersection Appearance the Direction Link will terminate at.</param>
        /// <param name="info">The movement info required to populate the Direction Link.</param>
        /// <returns>The new instance of a WayPoint Direction Link.</returns>
        private WayPointLink CreateWaypoint(IntersectionAppearance interApp, MovementInfo info)
        {
            RouteStop routeStop = new RouteStop(interApp.Location);

            AddressEx addressEx = new AddressEx(-1, new string[] { info.ExitStreet }, info.City, info.Region, "", info.Country);
            Intersection.Link link = new Intersection.Link();
            link.flags.ImpliedSpeedLimit = info.GetSpeedLimit(info.m_SpeedLimitUnit);
            link.flags.SPEED_UNITS = info.m_SpeedLimitUnit;
            link.flags.cflags = new char[12];

            link.Start = interApp.Location;
            link.End = interApp.Location;
            link.RoutingNetwork = interApp.RoutingNetwork;

            LatLon[] points = new LatLon[] { interApp.Location };
            WayPointLink wayLink = new WayPointLink(routeStop, interApp, interApp, addressEx, points, link);
            // A waypoint link has one point and no length, so it adds no travel time.
            wayLink.Time = 0;

            return wayLink;
        }

        /// <summary>
        /// Constructs a DIrection Link.
        /// </summary>
        /// <param name="from">The Intersection Appearance at which the Direction Link will originate.</param>
        /// <param name="to">The Instersection Appearance at which the Direction Link will terminate.</param>
        /// <param name="points">The points to construct the Direction Link from.</param>
        /// <param name="info">The info required to populate the Direction Link.</param>
        /// <returns>The new instance of a Direction Link.</returns>
        private DirectionLink CreateDirectionLink(IntersectionAppearance from, IntersectionAppearance to, LatLon[] points, MovementInfo info)
        {
            Intersection.Link link = new Intersection.Link();
            link.flags.ImpliedSpeedLimit = info.GetSpeedLimit(info.m_SpeedLimitUnit);
            link.flags.SPEED_UNITS = info.m_SpeedLimitUnit;

            link.Start = from.Location;
            link.End = to.Location;
            link.RoutingNetwork = from.RoutingNetwork;

            AddressEx addressEx = new AddressEx(-1, new string[] { info.ExitStreet }, info.City, info.Region, "", info.Country);
            DirectionLink dLink = new DirectionLink(points, addressEx, from, to, link);

            // The speed limit is read in km/h and converted to m/s so that the distance in metres
            // gives a time in seconds. For example, 36 km/h is 10 m/s, so a 250 m link takes 25 s.
            double speedMeters = MathUtil.ConvertUnits(info.GetSpeedLimit(SpeedUnit.KilometersPerHour), SpeedUnit.KilometersPerHour, SpeedUnit.MetersPerSecond);
            double distMeters = dLink.CalculateDistance(DistanceUnit.METERS);
            double timeHours = distMeters / speedMeters;
            // The time is stored as a whole number in hundredths. The 25 s example is stored as
            // 2500. A zero speed limit would divide by zero, but SetSpeedLimit only accepts
            // positive values.
            dLink.Time = Convert.ToUInt32((timeHours) * 100);

            return dLink;
        }

        /// <summary>
        /// Calculates the total distance so far from the last movement to the supplied Intersection Description.
        /// </summary>
        /// <param name="currDesc">The destination Intersection Description.</param>
        /// <param name="type">The MovementType of the previous movement.</param>
        /// <param name="unit">The Distance unit in which the result should be expressed.</param>
        /// <returns></returns>
        private double DistanceToPreviousMovement(IntersectionDescription currDesc, MovementType type, DistanceUnit unit)
        {
            // A departure has no previous movement, so its distance is zero.
            if (HasMovementType(type, MovementType.Depart))
            {
                return 0;
            }

            Movement prevMovement = null;
            for (int i = dirs.Count - 1; i >= 0; i--)
            {
                Movement mv = dirs[i] as Movement;
                if (mv != null)
                {
                    prevMovement = mv;
                    break;
                }
            }

            // The distance is summed over every link from the previous Movement's first outbound
            // link up to, but not including, currDesc.outbound. This relies on at least one
            // Movement already being in dirs, and on the link chain reaching currDesc.outbound.
            IntersectionDescription prevMovementInterDesc = prevMovement.FirstNode.Inter;
            DirectionLink dl = prevMovementInterDesc.outbound;

            DistanceMeter cme = new DistanceMeter();
            while(dl != currDesc.outbound)
            {
                cme.AddPoints(dl.Points);
                dl = dl.Next;
            }

            return cme.Distance(unit);
        }

        /// <summary>
        /// Constructs and adds a Movement as an element to an array of DirectionLinks and related objects. Calling this method completes
        /// the processing of a movement. 
        /// </summary>
        private void CreateAndAddMovement()
        {
            DrivingEvent drivingEvent = null;

            if (HasMovementType(prevType, MovementType.Turn))
            {
                TurnMovementEvent tEv = new TurnMovementEvent(prevDesc, dirs);
                tEv.InterDesc = prevDesc;
                tEv.TurnLeft = HasMovementType(prevType, MovementType.Left);
                tEv.TurnRight = HasMovementType(prevType, MovementType.Right);

                tEv.FirstLink = prevDesc.inbound;
                tEv.LastLink = prevDesc.outbound;

                // Both counts are fixed at 6 whatever the turn is.
                tEv.NumLefts = 6;
                tEv.NumRights = 6;

                drivingEvent = tEv;
            }
            else if (HasMovementType(prevType, MovementType.Depart))
            {
                DepartureMovementEvent dEv = new DepartureMovementEvent(prevDesc, dirs);
                dEv.TargetStreet = prevInfo.ExitStreet;
                dEv.heading = prevInfo.ExitHeading;

                DepartEvent dEv2 = new DepartEvent(prevDesc, dirs);
                dEv2.next = dEv;
                dEv.prev = dEv2;

                drivingEvent = dEv;
            }
            else if (HasMovementType(prevType, MovementType.Arrive))
            {
                ArrivalMovementEvent aEv = new ArrivalMovementEvent(prevDesc, dirs);
                aEv.interDesc = prevDesc;
                aEv.TargetStreet = prevInfo.ExitStreet;
                aEv.heading = prevInfo.ExitHeading;
                aEv.distance = DistanceToPreviousMovement(prevDesc, prevType, DistanceUnit.RADIANS);

                IntersectionDescription tid = dirs.CreateIntersectionDescriptionForDirections(prevDesc, prevDesc.IntersectionAppearance);
                tid.inbound = prevDesc.outbound;

                ArriveEvent aEv2 = new ArriveEvent(tid, dirs);
                aEv2.prev = aEv;
                aEv.next = aEv2;

                drivingEvent = aEv;
            }
            else if (HasMovementType(prevType, MovementType.JoinFreeway))
            {
                drivingEvent = new SFRampMovementEvent(prevDesc, dirs);
                drivingEvent.FirstLink = prevPrevDesc.outbound;
                drivingEvent.LastLink = prevDesc.inbound;
            }
            else if (HasMovementType(prevType, MovementType.LeaveFreeway))
            {
                drivingEvent = new FSRampMovementEvent(prevDesc, dirs);
                drivingEvent.FirstLink = prevPrevDesc.outbound;
                drivingEvent.LastLink = prevDesc.inbound;
            }
            else if (HasMovementType(prevType, MovementType.ChangeFreeways))
            {
                drivingEvent = new FFRampMovementEvent(prevDesc, dirs);
                drivingEvent.FirstLink = prevPrevDesc.outbound;
                drivingEvent.LastLink = prevDesc.inbound;
            }
            else if (HasMovementType(prevType, MovementType.Split))
            {
                // A split becomes a movement only when it has a left or right flag, or when both
                // its entry and exit headings are set. A split with neither produces no movement.
                if (HasMovementType(prevType, MovementType.Left) || HasMovementType(prevType, MovementType.Right) ||
                        (prevInfo.EntryHeading != -1 && prevInfo.ExitHeading != -1))
                {
                    prevDesc.TurnLeft = HasMovementType(prevType, MovementType.Left);
                    prevDesc.TurnRight = HasMovementType(prevType, MovementType.Right);
                    drivingEvent = new SplitMovementEvent(prevDesc, dirs);
                    ((SplitMovementEvent)drivingEvent).interDesc = prevDesc;
                }
            }
            else if (HasMovementType(prevType, MovementType.EmbarkFerry) || HasMovementType(prevType, MovementType.DisembarkFerry) || HasMovementType(prevType, MovementType.ChangeFerry))
            {
                if (HasMovementType(prevType, MovementType.EmbarkFerry))
                {
                    prevDesc.Type = IntersectionType.int_EmbarkFerry;
                }
                else if (HasMovementType(prevType, MovementType.DisembarkFerry))
                {
                    prevDesc.Type = IntersectionType.int_DisembarkFerry;
                }
                else
                {
                    prevDesc.Type = IntersectionType.int_ChangeFerry;
                }
                drivingEvent = new FerryMovementEvent(prevDesc, dirs);
            }
            else if (HasMovementType(prevType, MovementType.Roundabout))
            {
                drivingEvent = new RoundAboutMovementEvent(prevDesc, prevDesc, dirs);
                drivingEvent.FirstLink = prevDesc.inbound;
                drivingEvent.LastLink = prevDesc.outbound;
            }


            // Only movement events produce a direction entry. A null event, for example from a
            // skipped split, fails this test.
            if (drivingEvent is MovementEvent)
            {
                drivingEvent.distance = DistanceToPreviousMovement(prevDesc, prevType, DistanceUnit.RADIANS);
                drivingEvent.heading = prevInfo.ExitHeading;
                drivingEvent.TargetStreet = prevDesc.outbound.Name;

                dirs.directs.Add((drivingEvent as MovementEvent).CreateMovement());
            }

            if (prevNoteType != null)
            {


                DrivingNoteEvent drivingNoteEvent = null;

                if (prevNoteType == NoteType.StateChange)
                {
                    drivingNoteEvent = new StateChangesNoteEvent(prevDesc.loc, prevInfo.Region, prevDesc, prevInfo.Country, dirs);
                }
                else if (prevNoteType == NoteType.NameChange)
                {
                    drivingNoteEvent = new NameChangeNoteEvent(prevDesc, dirs);
                }
                else if (prevNoteType == NoteType.FreewayEnds)
                {
                    drivingNoteEvent = new FreewayEndsNoteEvent(prevDesc, dirs);
                }
                else if (prevNoteType == NoteType.TollwayBegins)
                {
                    drivingNoteEvent = new TollwayBeginsNoteEvent(prevDesc, dirs);
                }
                else if (prevNoteType == NoteType.TollwayEnds)
                {
                    drivingNoteEvent = new TollwayEndsNoteEvent(prevDesc, dirs);
                }

                if (drivingNoteEvent != null)
                {
                    drivingNoteEvent.TargetStreet = prevInfo.ExitStreet;
                    drivingNoteEvent.NoteDistance = DistanceToPreviousMovement(prevDesc, MovementType.None, DistanceUnit.RADIANS);
                    dirs.directs.Add(drivingNoteEvent.CreateNote());
                }
            }

            // The events are chained backward here, so each new event points to the one before it.
            if (drivingEvent != null)
            {
                prevDrivingEvent = drivingEvent;
                prevDrivingEvent.prev = prevPrevDrivingEvent;
            }
        }

        /// <summary>
        /// Constructs a departure movement from the first point of the supplied geogrpahic points, using the supplied details.
        /// </summary>
        /// <param name="departureIndex"></param>
        /// <param name="type"></param>
        /// <param name="info"></param>
        private void DefineDepartureMovement(int departureIndex, MovementType type, MovementInfo info)
        {
            _startAppearance = CreateInterApp(Points[departureIndex], null);
            DirectionLink wLink = CreateWaypoint(_startAppearance, info);
            dirs.AddLink(wLink);

            // Departing from a point other than the first index completes whatever movement is
            // pending before the departure state is reset below.
            if (departureIndex != 0)
            {
                CreateAndAddMovement();
            }

            // The departure is made of two descriptions on the same start intersection. The first
            // has no inbound link and uses the waypoint link as outbound. The second uses the
            // waypoint link as inbound, and its outbound is filled in by the next movement.
            IntersectionDescription null_to_Start = CreateInterDesc(null, _startAppearance, null, wLink);
            DepartEvent dEvent = new DepartEvent(null_to_Start, dirs);

            IntersectionDescription Start_to_Start = CreateInterDesc(null_to_Start, _startAppearance, wLink, null);

            prevPrevDesc = null_to_Start;
            prevDesc = Start_to_Start;
            prevPrevDrivingEvent = dEvent;
            prevInfo = info;
            prevType = type;
            prevNoteType = null;
            prevStartIndex = departureIndex;
        }

        /// <summary>
        /// Generates the Directions for the movements added to this DirectionsFactory.
        /// </summary>
        /// <returns>The generated directions.</returns>
        public Directions GenerateDirections()
        {
            // Both descriptions are set only once a departure has been added.
            if (prevDesc == null || prevPrevDesc == null)
            {
                throw new DirectionsFactoryMovementsException("Departure and Arrival movements must be created using AddMovement() before GenerateDirections() can be called");
            }

            if (!HasMovementType(prevType, MovementType.Arrive))
            {
                throw new DirectionsFactoryMovementsException("The final movement added must be an Arrival");
            }
            // The arrival is still pending, and this call completes it before times are added.
            CreateAndAddMovement();

            AddTimesToMovementsAndUpdateDirLinkTimes();

            return dirs;
        }

        /// <summary>
        /// Adds the time-to-next movement from the DrivingEvent of all but the last Movement.
        /// </summary>
        private void AddTimesToMovementsAndUpdateDirLinkTimes()
        {
            List<DepartureMovement> depMovs = new List<DepartureMovement>();
            foreach (object o in dirs)
            {
                Direction dir = o as Direction;
                if (dir != null)
                {
                    if (dir is DepartureMovement)
                    {
                        depMovs.Add(dir as DepartureMovement);
                    }
                }
            }

            // This turns per-link times into running totals. Each link adds the time of the link
            // before it, which has already been accumulated. The running total restarts at the
            // first link of every departure movement.
            for (int i = 0; i < dirs.SerializedDirectionLinks.Length; i++)
            {
                DirectionLink link = dirs.SerializedDirectionLinks[i];
                uint prevTime = 0;
                bool addPrev = true;
                foreach (DepartureMovement dep in depMovs)
                {
                    if (dep.Dir.FirstLink == link)
                    {
                        addPrev = false;
                        break;
                    }
                }
                // The first link has nothing before it, and a departure's first link starts a new
                // total. Both keep only their own time.
                if (addPrev && i > 0)
                {
                    prevTime = dirs.SerializedDirectionLinks[i - 1].Time;
                }

                link.Time += prevTime;
            }

            foreach (object o in dirs)
            {
                Direction dir = o as Direction;
                if (dir != null && dir.Dir != null && dir.Dir.LastLink != null)
                {
                    // Link times are kept in hundredths, so they are divided by 100 here.
                    // After the accumulation pass above, a last link stored as 2500 becomes a
                    // duration of 25. Integer division drops any remainder.
                    dir.Dir.Duration = dir.Dir.LastLink.Time / 100;
                }
            }
        }

        #endregion

        private Directions dirs;
        private IRouting routing;
        private IntersectionDescription prevDesc;
        private IntersectionDescription prevPrevDesc;
        private int prevStartIndex;
        private int prevEndIndex;
        private DrivingEvent prevDrivingEvent;
        private DrivingEvent prevPrevDrivingEvent;
        private MovementInfo prevInfo;
        private MovementType prevType;
        private NoteType? prevNoteType;
        private IntersectionAppearance _startAppearance = null;
        private int prevOutboundEnd;
        private LatLon[] _points;
    }

    /// <summary>
    /// Represents extra details about a movement to be used when constructing movements in the DirectionsFactory.
    /// </summary>
    public class MovementInfo
    {
        public string ExitStreet = string.Empty;
        public string City = string.Empty;
        public string Region = string.Empty;
        public Country Country;
        /// <summary>
        /// -1 marks a heading as unset. The split check in the factory relies on this value.
        /// </summary>
        public float EntryHeading = -1.0f;
        public float ExitHeading = -1.0f;

        /// <summary>
        /// The default speed limit is 35 mph until SetSpeedLimit is called.
        /// </summary>
        private int m_SpeedLimit = 35;
        internal SpeedUnit m_SpeedLimitUnit = SpeedUnit.MilesPerHour;

        /// <summary>
        /// Sets a speed limit for this movement.
        /// </summary>
        /// <param name="speedLimit">The speed limit.</param>
        /// <param name="unit">The units in which the speed limit is expressed.</param>
        public void SetSpeedLimit(int speedLimit, SpeedUnit unit)
        {
            if (speedLimit > 0)
            {
                m_SpeedLimit = speedLimit;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Speed limit must be set to a positive non-zero value");
            }
            if (unit != SpeedUnit.Unknown)
            {
                m_SpeedLimitUnit = unit;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Speed unit must be set to a sensible unit");
            }
        }

        /// <summary>
        /// Gets the speed limit.
        /// </summary>
        /// <param name="unit">The units in which the speed limit should be expressed.</param>
        public int GetSpeedLimit(SpeedUnit unit)
        {
            // The conversion result is cut down to a whole number.
            return (int)MathUtil.ConvertUnits(m_SpeedLimit, m_SpeedLimitUnit, unit);
        }
    }
}
