/*
 * Wraps a local and a remote route engine behind one routing object, and picks which one answers
 * each read from the repository bound to the current thread. Setters and stop edits go to both
 * engines, so whichever one is picked later holds the same stops, vehicle, time and strategy.
 * Reads such as directions, costs, stop lists and calculation state come only from the picked
 * engine. Route state can be filled from CSV stop rows or from an XML element, written back to
 * XML, or serialized whole through a stream. Speed-limit lookups and constraint queries need the
 * local engine: speed-limit lookups throw otherwise, and constraint queries return an empty list.
 * Travel direction is worked out from computed directions or from link flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated, Serializable]
    public class Route : IRoute, IDisposable
    {
        /// <summary>
        /// Engine used whenever the current thread's repository is not a LocalRepository, including
        /// when there is no repository at all.
        /// </summary>
        private RemoteRoute remote;
        /// <summary>
        /// Engine used when the current thread's repository is a LocalRepository. It is also the
        /// only engine this class gives bonded links, route progress and constraints loaded from
        /// XML.
        /// </summary>
        private LocalRoute local;
        public static int MemoryLimit;
        internal string TrafficSource;
        private const double UnsetSpeed = -1.0;

        /// <summary>
        /// Turns each key string into a number. Text that parses as an integer is cast to uint.
        /// Strings shorter than two characters become 0. Any other string packs its first two ASCII
        /// bytes, with the second byte high. For example "AB" gives (66 &lt;&lt; 8) + 65 = 16961.
        /// </summary>
        internal static uint[] ConvertCustomRoutingAccessKeysFromStrings(string[] customRoutingAccessKeys)
        {
            // A null array is treated as an empty one rather than passed on.
            customRoutingAccessKeys = customRoutingAccessKeys ?? new string[0];
            return ArrayUtils.ConvertAll<string, uint>(customRoutingAccessKeys, delegate (string key) {
                int num;
                // Integer parsing is tried before character packing, so "12" becomes 12, not a
                // byte pair.
                if (ParseUtil.TryParseInt(key, out num))
                {
                    return (uint) num;
                }
                // Empty and one-character keys have no second byte to pack, so they map to 0.
                if (key.Length < 2)
                {
                    return 0;
                }
                byte[] bytes = Encoding.ASCII.GetBytes(key);
                // Little-endian packing of the first two bytes. Any characters after the second
                // are ignored, so "ABC" and "AB" both give 16961.
                return ((uint)bytes[1] << 8) + bytes[0];
            });
        }

        /// <summary>
        /// Reverse conversion only prints each number in decimal. A key loaded as "AB" therefore
        /// comes back as "16961", which parses back to the same number on the next load.
        /// </summary>
        internal static string[] ConvertCustomRoutingAccessKeysToStrings(uint[] customRoutingAccessKeys)
        {
            return ArrayUtils.ConvertAll<uint, string>(customRoutingAccessKeys, delegate (uint key) {
                return key.ToString();
            });
        }

        /// <summary>
        /// Opens the file read-only and hands it to LoadRouteHighlightFromReader. The using blocks
        /// dispose the reader and the stream even if loading throws.
        /// </summary>
        public void LoadRouteHighlightFromCsv(string csvFilename)
        {
            using (FileStream stream = new FileStream(csvFilename, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    this.LoadRouteHighlightFromReader(reader);
                }
            }
        }

        /// <summary>
        /// Replaces all route contents with stops read from CSV text. The first line is a header
        /// that must name Lat, Lon, TimeSincePreviousStop, Speed and Heading, in any order; extra
        /// columns are ignored. Each later non-blank line becomes one RouteStop. The stops are
        /// added in a single batch, and only after the whole text has parsed.
        /// </summary>
        internal void LoadRouteHighlightFromReader(TextReader reader)
        {
            // Clearing happens before parsing, so a parse failure leaves the route empty rather
            // than holding its old stops.
            this.Clear();
            List<RouteStop> list = new List<RouteStop>();
            try
            {
                // Splitting on CR and LF separately turns each CRLF pair into an extra empty
                // entry. The blank-line check below drops those entries.
                string[] strArray = reader.ReadToEnd().Split(new char[] { '\r', '\n' });
                // Empty input still yields one empty header entry. GetColumn then throws, and the
                // catch below wraps that error.
                string[] columns = strArray[0].Split(new char[] { ',' });
                int column = GetColumn(columns, "Lat");
                int num2 = GetColumn(columns, "Lon");
                int num3 = GetColumn(columns, "TimeSincePreviousStop");
                int num4 = GetColumn(columns, "Speed");
                int num5 = GetColumn(columns, "Heading");
                for (int i = 1; i < strArray.Length; i++)
                {
                    if (strArray[i].Trim().Length != 0)
                    {
                        string[] strArray2 = strArray[i].Split(new char[] { ',' });
                        RouteStop item = new RouteStop(Convert.ToDouble(strArray2[column]), Convert.ToDouble(strArray2[num2])) {
                            TimeSincePreviousStop = Convert.ToInt32(strArray2[num3]),
                            Speed = (float) Convert.ToDouble(strArray2[num4]),
                            Heading = (float) Convert.ToDouble(strArray2[num5])
                        };
                        list.Add(item);
                    }
                }
            }
            catch (Exception exception)
            {
                // The number in the message is how many stops had parsed before the failure, not a
                // physical line index. Blank lines are not counted, and a header problem reports
                // 0.
                throw new Exception($"Failed to load route stops from csv at line {list.Count}.", exception);
            }
            // Validation is switched off for the batch add. The previous setting is restored in
            // the finally block, even if AddStops throws.
            bool disableValidationOnAddStop = this.DisableValidationOnAddStop;
            try
            {
                this.DisableValidationOnAddStop = true;
                this.AddStops(list.ToArray());
            }
            finally
            {
                this.DisableValidationOnAddStop = disableValidationOnAddStop;
            }
        }

        /// <summary>
        /// Matches a header cell exactly and case-sensitively, then retries with the name wrapped
        /// in double quotes. A cell with surrounding spaces matches neither form. When the column
        /// is missing, the IOException message shows the quoted form, because the name has been
        /// reassigned by then.
        /// </summary>
        private static int GetColumn(string[] columns, string column)
        {
            int index = Array.IndexOf<string>(columns, column);
            if (index < 0)
            {
                column = "\"" + column + "\"";
                index = Array.IndexOf<string>(columns, column);
                if (index < 0)
                {
                    throw new IOException($"Can't find column {column}");
                }
            }
            return index;
        }

        /// <summary>
        /// Write-only. Only the local engine receives the value; the remote engine is never given
        /// bonded links.
        /// </summary>
        public IList<ulong> BondedLinks
        {
            set
            {
                this.local.BondedLinks = value;
            }
        }

        /// <summary>
        /// Every read in this class goes through this selector. The choice is made on each access,
        /// so the same Route can answer from different engines on threads bound to different
        /// repositories.
        /// </summary>
        internal IRoute InternalRoute
        {
            get
            {
                if (!(Repository.CurrentThreadRepository is LocalRepository))
                {
                    return this.remote;
                }
                return this.local;
            }
        }

        /// <summary>
        /// Read from the picked engine but written to both, so switching repositories keeps the
        /// vehicle. The local engine is written first, so if that write throws, neither engine
        /// takes the new spec.
        /// </summary>
        public Zennetia.GeoBase.Routing.VehicleSpec VehicleSpec
        {
            get
            {
                return this.InternalRoute.VehicleSpec;
            }
            set
            {
                this.local.VehicleSpec = value;
                this.remote.VehicleSpec = value;
            }
        }

        /// <summary>
        /// Same mirror pattern as VehicleSpec. The value also feeds the speed-limit lookups below.
        /// XML stores it as UTC ticks, so a round trip keeps the same instant.
        /// </summary>
        public DateTime CurrentTime
        {
            get
            {
                return this.InternalRoute.CurrentTime;
            }
            set
            {
                this.local.CurrentTime = value;
                this.remote.CurrentTime = value;
            }
        }

        /// <summary>
        /// The setter stores the keys in the picked engine's strategy as a Set. It then pushes that
        /// strategy's keys, as arrays, to whichever engines are non-null. The getter returns the
        /// strategy's keys as a new array.
        /// </summary>
        [Obsolete("Please set the CustomRoutingAccessKeys on the RoutingStrategy instead.")]
        public string[] CustomRoutingAccessKeys
        {
            get
            {
                return ArrayUtils.ToArray<string>(this.Strategy.CustomRoutingAccessKeys);
            }
            set
            {
                this.Strategy.CustomRoutingAccessKeys = new Set<string>(value);
                if (this.local != null)
                {
                    this.local.CustomRoutingAccessKeys = ArrayUtils.ToArray<string>(this.Strategy.CustomRoutingAccessKeys);
                }
                if (this.remote != null)
                {
                    this.remote.CustomRoutingAccessKeys = ArrayUtils.ToArray<string>(this.Strategy.CustomRoutingAccessKeys);
                }
            }
        }

        /// <summary>
        /// The licence check runs before any engine is created, so an unlicensed caller gets the
        /// exception and no engines are built.
        /// </summary>
        public Route()
        {
            GeoBaseLicense.CheckCanRoute();
            this.local = new LocalRoute();
            this.remote = new RemoteRoute();
        }

        /// <summary>
        /// Takes ready-made engines as they are. Nothing here copies settings from one engine to
        /// the other.
        /// </summary>
        internal Route(LocalRoute localRoute, RemoteRoute remoteRoute)
        {
            GeoBaseLicense.CheckCanRoute();
            this.local = localRoute;
            this.remote = remoteRoute;
        }

        /// <summary>
        /// Rebuilds the route from an XML element after clearing it. Missing optional children
        /// (StartTime, UseTollRoads, Start, End, Strategy, Constraints) leave the cleared state in
        /// place. A child that is present but lacks a needed attribute, or holds text that doesn't
        /// parse, throws.
        /// </summary>
        public void FromXml(XmlNode doc)
        {
            this.Clear();
            Zennetia.GeoBase.Routing.VehicleSpec vehicleSpec;
            // The XPath union accepts either element name, and SelectSingleNode returns whichever
            // comes first in document order. A VehicleType element is decoded with the whole route
            // element as extra context; a VehicleSpec element is decoded on its own.
            XmlNode node = doc.SelectSingleNode("VehicleType|VehicleSpec");
            if (node == null)
            {
                // With no vehicle element, the route uses a plain Auto vehicle.
                vehicleSpec = new Zennetia.GeoBase.Routing.VehicleSpec {
                    VehicleType = VehicleType.Auto
                };
            }
            else if (node.Name == "VehicleType")
            {
                vehicleSpec = VehicleSpecEncodingXml.DecodeVehicleSpec(node, doc);
            }
            else
            {
                vehicleSpec = VehicleSpecEncodingXml.DecodeVehicleSpec(node);
            }
            try
            {
                // If the licence does not allow the vehicle, the exception is swallowed. The route
                // keeps whatever spec it already had and loading continues.
                this.VehicleSpec = vehicleSpec;
            }
            catch (InvalidLicenseException)
            {
            }
            node = doc.SelectSingleNode("StartTime");
            if (node != null)
            {
                // The ticks attribute is read as a UTC DateTime, matching what ToXmlString writes.
                this.CurrentTime = new DateTime(long.Parse(node.Attributes["ticks"].Value), DateTimeKind.Utc);
            }
            node = doc.SelectSingleNode("UseTollRoads");
            if (node != null)
            {
                // UseTollRoads is applied to the current strategy. If a Strategy element is
                // present, it is read later and replaces the whole strategy, overriding this
                // value.
                this.Strategy.UseTollRoads = bool.Parse(node.InnerText);
            }
            node = doc.SelectSingleNode("Start");
            if (node != null)
            {
                RouteStop stop = new RouteStop(node);
                this.Start = stop;
            }
            node = doc.SelectSingleNode("End");
            if (node != null)
            {
                RouteStop stop2 = new RouteStop(node);
                this.End = stop2;
            }
            int at = 0;
            foreach (XmlNode node2 in doc.SelectNodes("Stop"))
            {
                RouteStop stop3;
                // Attribute presence alone picks the stop type, and Waypoint is tested first. A
                // Stop carrying both Waypoint and Break attributes therefore loads as a Waypoint.
                if (node2.Attributes.GetNamedItem("Waypoint") != null)
                {
                    stop3 = new Waypoint(node2);
                }
                else if (node2.Attributes.GetNamedItem("Break") != null)
                {
                    stop3 = new Zennetia.GeoBase.Break(node2);
                }
                else
                {
                    stop3 = new RouteStop(node2);
                }
                // Stops are inserted at positions 0, 1, 2 and so on without renumbering.
                // NumberStops then runs once after the loop instead of once per insert.
                this.AddStopNoNumber(stop3, at++);
            }
            this.NumberStops();
            // The cost function is captured before the strategy may be replaced, and reattached
            // afterwards. This keeps a cost function set in code when a Strategy element is
            // loaded.
            RouteCustomCostFunc customCostFunction = this.Strategy.CustomCostFunction;
            node = doc.SelectSingleNode("Strategy");
            if (node != null)
            {
                // The Strategy setter forces a recalculation before storing the decoded strategy
                // in both engines.
                this.Strategy = StrategyEncodingXml.DecodeStrategy(node);
            }
            if (customCostFunction != null)
            {
                this.Strategy.CustomCostFunction = customCostFunction;
            }
            node = doc.SelectSingleNode("Constraints");
            if (node != null)
            {
                // Each Link child needs FirstLinkID, StartLocation, FirstLocation and EndLocation
                // children, carrying id, start, first and end attributes. Constraints go only to
                // the local engine, each with an empty link list, because the XML holds only the
                // first link id.
                foreach (XmlNode node3 in node.SelectNodes("Link"))
                {
                    XmlNode node4 = node3.SelectSingleNode("FirstLinkID");
                    ulong linkid = ulong.Parse(node4.Attributes["id"].Value);
                    node4 = node3.SelectSingleNode("StartLocation");
                    LatLon start = new LatLon(node4.Attributes["start"].Value);
                    node4 = node3.SelectSingleNode("FirstLocation");
                    LatLon first = new LatLon(node4.Attributes["first"].Value);
                    node4 = node3.SelectSingleNode("EndLocation");
                    LatLon end = new LatLon(node4.Attributes["end"].Value);
                    this.local.AddConstraint(linkid, new List<ulong>(), start, first, end);
                }
            }
        }

        internal bool Disposed { get; private set; }

        /// <summary>
        /// Only the first call does any work. The engines are disposed only on an explicit Dispose,
        /// never from the finalizer, following the standard dispose pattern for managed members.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    this.local.Dispose();
                    this.remote.Dispose();
                }
                this.Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Once the engines are disposed, finalization is suppressed so the finalizer does not
            // run later.
            GC.SuppressFinalize(this);
        }

        ~Route()
        {
            // From the finalizer, the route is only marked disposed; the engines are left alone.
            this.Dispose(false);
        }

        public void Serialize(Stream outputStream)
        {
            // Writes the whole Route object through ObjectSerializer. The class is marked
            // Serializable for this purpose.
            ObjectSerializer.Serialize(outputStream, this);
        }

        public static Route Deserialize(Stream inputStream)
        {
            // Reads back a Route in the format that Serialize writes.
            return ObjectSerializer.Deserialize<Route>(inputStream);
        }

        /// <summary>
        /// Appends one Route element to the given node. Children are written in this order: vehicle
        /// spec, StartTime, Start, End, each Stop in stop order, strategy, then Constraints.
        /// FromXml finds each of these by name.
        /// </summary>
        public void ToXmlString(XmlNode node)
        {
            XmlDocument ownerDocument;
            // An XmlDocument has no owner document of its own, so when a whole document is passed
            // it is used directly to create the elements.
            XmlDocument parentNode = node as XmlDocument;
            if (parentNode != null)
            {
                ownerDocument = parentNode;
            }
            else
            {
                ownerDocument = node.OwnerDocument;
            }
            XmlElement newChild = ownerDocument.CreateElement("Route");
            if (newChild.ChildNodes.Count < 1)
            {
                VehicleSpecEncodingXml.EncodeVehicleSpec(this.VehicleSpec, newChild);
                XmlElement node3 = ownerDocument.CreateElement("StartTime");
                XmlAttribute attribute = ownerDocument.CreateAttribute("ticks");
                // Written as UTC ticks so that FromXml, which reads the value back as UTC,
                // recovers the same instant.
                attribute.Value = this.CurrentTime.ToUniversalTime().Ticks.ToString();
                node3.SetAttributeNode(attribute);
                newChild.AppendChild(node3);
                if (this.Start != null)
                {
                    XmlElement element = this.Start.GetXml(ownerDocument, "Start");
                    newChild.AppendChild(element);
                }
                if (this.End != null)
                {
                    XmlElement element2 = this.End.GetXml(ownerDocument, "End");
                    newChild.AppendChild(element2);
                }
                // Stops come from the picked engine through GetStop, indexed from 0 to StopCount -
                // 1.
                for (int i = 0; i < this.StopCount; i++)
                {
                    RouteStop stop = this.GetStop(i);
                    XmlElement element3 = stop.GetXml(ownerDocument, "Stop");
                    newChild.AppendChild(element3);
                }
            }
            StrategyEncodingXml.EncodeStrategy(this.Strategy, newChild);
            XmlElement element4 = ownerDocument.CreateElement("Constraints");
            // Constraints are written only when the local engine is picked and holds at least one.
            // Otherwise no Constraints element is appended at all.
            LocalRoute internalRoute = this.InternalRoute as LocalRoute;
            if ((internalRoute != null) && (internalRoute.Constraints.Count > 0))
            {
                foreach (ConstraintInfo info in internalRoute.Constraints)
                {
                    XmlElement element5 = ownerDocument.CreateElement("Link");
                    element4.AppendChild(element5);
                    XmlElement element6 = ownerDocument.CreateElement("FirstLinkID");
                    XmlAttribute attribute2 = ownerDocument.CreateAttribute("id");
                    attribute2.Value = info.FirstLinkId.ToString();
                    element6.SetAttributeNode(attribute2);
                    element5.AppendChild(element6);
                    XmlElement element7 = ownerDocument.CreateElement("StartLocation");
                    XmlAttribute attribute3 = ownerDocument.CreateAttribute("start");
                    // Each location is written with ToStringWithZ. FromXml parses it back through
                    // the LatLon string constructor.
                    attribute3.Value = info.StartLocation.ToStringWithZ();
                    element7.SetAttributeNode(attribute3);
                    element5.AppendChild(element7);
                    XmlElement element8 = ownerDocument.CreateElement("FirstLocation");
                    XmlAttribute attribute4 = ownerDocument.CreateAttribute("first");
                    attribute4.Value = info.FirstInterLocation.ToStringWithZ();
                    element8.SetAttributeNode(attribute4);
                    element5.AppendChild(element8);
                    XmlElement element9 = ownerDocument.CreateElement("EndLocation");
                    XmlAttribute attribute5 = ownerDocument.CreateAttribute("end");
                    attribute5.Value = info.EndLocation.ToStringWithZ();
                    element9.SetAttributeNode(attribute5);
                    element5.AppendChild(element9);
                }
                newChild.AppendChild(element4);
            }
            node.AppendChild(newChild);
        }

        /// <summary>
        /// Local engine only: while the remote engine is picked, reads return null and writes are
        /// dropped.
        /// </summary>
        public RouteProgress RouteProgress
        {
            get
            {
                if (this.InternalRoute is LocalRoute)
                {
                    return this.local.RouteProgress;
                }
                return null;
            }
            set
            {
                if (this.InternalRoute is LocalRoute)
                {
                    this.local.RouteProgress = value;
                }
            }
        }

        /// <summary>
        /// Both engines start with the same start and end stop instances. The licence check comes
        /// first.
        /// </summary>
        public Route(RouteStop start, RouteStop end)
        {
            GeoBaseLicense.CheckCanRoute();
            this.local = new LocalRoute(start, end);
            this.remote = new RemoteRoute(start, end);
        }

        /// <summary>
        /// Reading returns the picked engine's stops. Writing clears both engines and, unless the
        /// value is null, adds the same array to each, so assigning null just empties the stops.
        /// </summary>
        internal RouteStop[] Stops
        {
            get
            {
                if (!(Repository.CurrentThreadRepository is LocalRepository))
                {
                    return this.remote.Stops;
                }
                return this.local.Stops;
            }
            set
            {
                this.local.ClearStops();
                this.remote.ClearStops();
                if (value != null)
                {
                    this.local.AddStops(value);
                    this.remote.AddStops(value);
                }
            }
        }

        /// <summary>
        /// Reads true if either engine has validation off. Setting writes the same flag to both
        /// engines, and LoadRouteHighlightFromReader saves and restores it this way around a batch
        /// add.
        /// </summary>
        internal bool DisableValidationOnAddStop
        {
            get
            {
                return (this.local.DisableValidationOnAddStop || this.remote.DisableValidationOnAddStop);
            }
            set
            {
                this.local.DisableValidationOnAddStop = value;
                this.remote.DisableValidationOnAddStop = value;
            }
        }

        /// <summary>
        /// Each stop edit goes to both engines with the same arguments, so their stop lists stay
        /// aligned by index.
        /// </summary>
        public void AddStop(RouteStop stop)
        {
            this.local.AddStop(stop);
            this.remote.AddStop(stop);
        }

        public bool PersistNetwork
        {
            get
            {
                return this.InternalRoute.PersistNetwork;
            }
            set
            {
                this.local.PersistNetwork = value;
                this.remote.PersistNetwork = value;
            }
        }

        /// <summary>
        /// The settings from here through ContractionHierarchiesClientProperties all follow one
        /// pattern. The getter reads the picked engine through its RouteBase type, and the setter
        /// writes the same value to both engines.
        /// </summary>
        internal DirectionsCompletionRequest DirectionsCompletion
        {
            get
            {
                return (this.InternalRoute as RouteBase).DirectionsCompletion;
            }
            set
            {
                this.local.DirectionsCompletion = value;
                this.remote.DirectionsCompletion = value;
            }
        }

        internal string ContractionHierarchyServerHostName
        {
            get
            {
                return (this.InternalRoute as RouteBase).ContractionHierarchyServerHostName;
            }
            set
            {
                this.local.ContractionHierarchyServerHostName = value;
                this.remote.ContractionHierarchyServerHostName = value;
            }
        }

        internal int ContractionHierarchyServerPort
        {
            get
            {
                return (this.InternalRoute as RouteBase).ContractionHierarchyServerPort;
            }
            set
            {
                this.local.ContractionHierarchyServerPort = value;
                this.remote.ContractionHierarchyServerPort = value;
            }
        }

        internal bool UseContractionHierarchies
        {
            get
            {
                return (this.InternalRoute as RouteBase).UseContractionHierarchies;
            }
            set
            {
                this.local.UseContractionHierarchies = value;
                this.remote.UseContractionHierarchies = value;
            }
        }

        internal TimeSpan ContractionHierarchiesTimeout
        {
            get
            {
                return (this.InternalRoute as RouteBase).ContractionHierarchiesTimeout;
            }
            set
            {
                this.local.ContractionHierarchiesTimeout = value;
                this.remote.ContractionHierarchiesTimeout = value;
            }
        }

        internal bool ContractionHierarchyAllowFallback
        {
            get
            {
                return (this.InternalRoute as RouteBase).ContractionHierarchyAllowFallback;
            }
            set
            {
                this.local.ContractionHierarchyAllowFallback = value;
                this.remote.ContractionHierarchyAllowFallback = value;
            }
        }

        internal bool ContractionHierarchyAllowDetour
        {
            get
            {
                return (this.InternalRoute as RouteBase).ContractionHierarchyAllowDetour;
            }
            set
            {
                this.local.ContractionHierarchyAllowDetour = value;
                this.remote.ContractionHierarchyAllowDetour = value;
            }
        }

        internal Dictionary<string, object> ContractionHierarchiesClientProperties
        {
            get
            {
                return (this.InternalRoute as RouteBase).ContractionHierarchiesClientProperties;
            }
            set
            {
                this.local.ContractionHierarchiesClientProperties = value;
                this.remote.ContractionHierarchiesClientProperties = value;
            }
        }

        public void AddStop(RouteStop stop, int at)
        {
            this.local.AddStop(stop, at);
            this.remote.AddStop(stop, at);
        }

        /// <summary>
        /// Each engine appends at its own current count, so the stop lands last in both engines
        /// even if their counts differ.
        /// </summary>
        public void AddStopAtEnd(RouteStop stop)
        {
            this.remote.AddStop(stop, this.remote.StopCount);
            this.local.AddStop(stop, this.local.StopCount);
        }

        public void AddStops(params RouteStop[] stops)
        {
            this.local.AddStops(stops);
            this.remote.AddStops(stops);
        }

        /// <summary>
        /// Inserts without renumbering. Callers that add several stops this way must call
        /// NumberStops afterwards, as FromXml does.
        /// </summary>
        internal void AddStopNoNumber(RouteStop stop, int at)
        {
            this.local.AddStopNoNumber(stop, at);
            this.remote.AddStopNoNumber(stop, at);
        }

        /// <summary>
        /// Renumbers the stops in both engines after a batch of AddStopNoNumber inserts.
        /// </summary>
        internal void NumberStops()
        {
            this.local.NumberStops();
            this.remote.NumberStops();
        }

        /// <summary>
        /// Calculation runs only on the picked engine. The other engine keeps whatever calculation
        /// state it had before.
        /// </summary>
        public void Calculate()
        {
            this.InternalRoute.Calculate();
        }

        public void Calculate(CancellationToken cancelToken)
        {
            this.InternalRoute.Calculate(cancelToken);
        }

        public void Calculate(UnitSystem units)
        {
            this.InternalRoute.Calculate(units);
        }

        public void Calculate(UnitSystem units, CancellationToken cancelToken)
        {
            this.InternalRoute.Calculate(units, cancelToken);
        }

        public void Calculate(UnitSystem units, IAsyncDirectionsHandler handler)
        {
            this.InternalRoute.Calculate(units, handler);
        }

        public void Calculate(UnitSystem units, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
        {
            this.InternalRoute.Calculate(units, handler, cancelToken);
        }

        /// <summary>
        /// The overload without a token passes a newly constructed CancellationToken.
        /// </summary>
        public double[][] CalculateCostMatrix()
        {
            return this.InternalRoute.CalculateCostMatrix(new CancellationToken());
        }

        public double[][] CalculateCostMatrix(CancellationToken cancelToken)
        {
            return this.InternalRoute.CalculateCostMatrix(cancelToken);
        }

        /// <summary>
        /// Reflects only the picked engine, so it can read false after a repository switch even if
        /// the other engine has calculated.
        /// </summary>
        public bool Calculated
        {
            get
            {
                return this.InternalRoute.Calculated;
            }
        }

        /// <summary>
        /// Clears both engines, local first. FromXml and the CSV loader rely on this to start from
        /// an empty route.
        /// </summary>
        public void Clear()
        {
            this.local.Clear();
            this.remote.Clear();
        }

        public void ClearStops()
        {
            this.local.ClearStops();
            this.remote.ClearStops();
        }

        /// <summary>
        /// Removes the stop from both engines, passing the same instance to each.
        /// </summary>
        public void DeleteStop(RouteStop aStop)
        {
            this.local.DeleteStop(aStop);
            this.remote.DeleteStop(aStop);
        }

        public RouteStop End
        {
            get
            {
                return this.InternalRoute.End;
            }
            set
            {
                // A Waypoint cannot be a route end. The check runs before either engine is
                // touched, so a rejected value leaves both engines unchanged.
                if (value is Zennetia.GeoBase.Waypoint)
                {
                    throw new WaypointStartEndException();
                }
                this.local.End = value;
                this.remote.End = value;
            }
        }

        /// <summary>
        /// Only the picked engine is marked for recalculation.
        /// </summary>
        public void ForceRecalculate()
        {
            this.InternalRoute.ForceRecalculate();
        }

        public Directions GetDirections()
        {
            return this.InternalRoute.GetDirections();
        }

        public Directions GetDirections(CancellationToken cancelToken)
        {
            return this.InternalRoute.GetDirections(cancelToken);
        }

        public Directions GetDirections(UnitSystem units)
        {
            return this.InternalRoute.GetDirections(units);
        }

        public Directions GetDirections(UnitSystem units, CancellationToken cancelToken)
        {
            return this.InternalRoute.GetDirections(units, cancelToken);
        }

        public Directions GetDirections(string culture)
        {
            return this.InternalRoute.GetDirections(culture);
        }

        public Directions GetDirections(string culture, CancellationToken cancelToken)
        {
            return this.InternalRoute.GetDirections(culture, cancelToken);
        }

        public Directions GetDirections(UnitSystem units, string culture)
        {
            return this.InternalRoute.GetDirections(units, culture);
        }

        public Directions GetDirections(UnitSystem units, string culture, CancellationToken cancelToken)
        {
            return this.InternalRoute.GetDirections(units, culture, cancelToken);
        }

        /// <summary>
        /// The handler overload without a token supplies a newly constructed one.
        /// </summary>
        public Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler)
        {
            return this.InternalRoute.GetDirections(units, culture, handler, new CancellationToken());
        }

        public Directions GetDirections(UnitSystem units, string culture, IAsyncDirectionsHandler handler, CancellationToken cancelToken)
        {
            return this.InternalRoute.GetDirections(units, culture, handler, cancelToken);
        }

        public Directions GetQuickDirections()
        {
            return this.InternalRoute.GetQuickDirections(new CancellationToken());
        }

        public Directions GetQuickDirections(CancellationToken cancelToken)
        {
            return this.InternalRoute.GetQuickDirections(cancelToken);
        }

        public Directions GetPath()
        {
            return this.InternalRoute.GetPath(new CancellationToken());
        }

        public Directions GetPath(CancellationToken cancelToken)
        {
            return this.InternalRoute.GetPath(cancelToken);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogicalStreetLink[] GetPathLogicalStreetLinks()
        {
            return this.InternalRoute.GetPathLogicalStreetLinks();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogicalStreetLink[] GetPathLogicalStreetLinks(CancellationToken cancelToken)
        {
            return this.InternalRoute.GetPathLogicalStreetLinks(cancelToken);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time)
        {
            // Without a cost limit, LinkCost.Infinite is passed as the maximum cost.
            this.InternalRoute.GetTimeAndDistance(units, out distance, out time, LinkCost.Infinite);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, CancellationToken cancelToken)
        {
            this.InternalRoute.GetTimeAndDistance(units, out distance, out time, LinkCost.Infinite, cancelToken);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost)
        {
            this.InternalRoute.GetTimeAndDistance(units, out distance, out time, maxCost);
        }

        public void GetTimeAndDistance(DistanceUnit units, out double distance, out TimeSpan time, LinkCost maxCost, CancellationToken cancelToken)
        {
            this.InternalRoute.GetTimeAndDistance(units, out distance, out time, maxCost, cancelToken);
        }

        public RouteStop GetStop(int number)
        {
            return this.InternalRoute.GetStop(number);
        }

        public Directions GetRouteHighlight()
        {
            // The route-fitting licence is checked on every call, before the picked engine does
            // any work. The other GetRouteHighlight overloads repeat the same check.
            GeoBaseLicense.CheckCanUseRouteFitting();
            return this.InternalRoute.GetRouteHighlight();
        }

        public Directions GetRouteHighlight(CancellationToken cancelToken)
        {
            GeoBaseLicense.CheckCanUseRouteFitting();
            return this.InternalRoute.GetRouteHighlight(cancelToken);
        }

        public Directions GetRouteHighlight(string dataUrl)
        {
            GeoBaseLicense.CheckCanUseRouteFitting();
            return this.InternalRoute.GetRouteHighlight(dataUrl);
        }

        public Directions GetRouteHighlight(string dataUrl, CancellationToken cancelToken)
        {
            GeoBaseLicense.CheckCanUseRouteFitting();
            return this.InternalRoute.GetRouteHighlight(dataUrl, cancelToken);
        }

        public void OptimizeStops()
        {
            this.InternalRoute.OptimizeStops();
        }

        public OptimizeResult OptimizeStops(DateTime startTime)
        {
            return this.InternalRoute.OptimizeStops(startTime);
        }

        internal OptimizeResult OptimizeStops(DateTime startTime, OptimizeStopOptions options, int numberThreads)
        {
            // This internal overload reaches the extra options and thread count through the picked
            // engine's RouteBase type.
            return (this.InternalRoute as RouteBase).OptimizeStops(startTime, options, numberThreads);
        }

        internal void SetUpGeoStreamTraffic()
        {
        }

        public RouteStop Start
        {
            get
            {
                return this.InternalRoute.Start;
            }
            set
            {
                // A Waypoint cannot be a route start. The check runs before either engine is
                // touched, so a rejected value leaves both engines unchanged.
                if (value is Zennetia.GeoBase.Waypoint)
                {
                    throw new WaypointStartEndException();
                }
                this.local.Start = value;
                this.remote.Start = value;
            }
        }

        public int StopCount
        {
            get
            {
                return this.InternalRoute.StopCount;
            }
        }

        public Zennetia.GeoBase.Routing.RoutingStrategy Strategy
        {
            get
            {
                return this.InternalRoute.Strategy;
            }
            set
            {
                // ForceRecalculate runs on the picked engine before the new strategy is stored, so
                // a result calculated under the old strategy is not reused. The unpicked engine is
                // only given the new strategy.
                this.ForceRecalculate();
                this.local.Strategy = value;
                this.remote.Strategy = value;
            }
        }

        public List<ConstraintLinks> GetConstraints(LatLon latLon)
        {
            // The public overload returns only valid constraints.
            return this.GetConstraints(latLon, true);
        }

        /// <summary>
        /// Returns an empty list while the remote engine is picked. Otherwise the location is
        /// reverse geocoded to find its time zone, falling back to GMT when none is returned, and
        /// the local engine filters its constraints with that zone.
        /// </summary>
        public List<ConstraintLinks> GetConstraints(LatLon latLon, bool validOnly)
        {
            if (!(this.InternalRoute is LocalRoute))
            {
                return new List<ConstraintLinks>();
            }
            LocalRoute internalRoute = this.InternalRoute as LocalRoute;
            TimeZone? timeZone = GeoCoder.ReverseGeoCodeFull(latLon).TimeZone;
            return internalRoute.GetConstraints(latLon, timeZone.GetValueOrDefault(TimeZone.GMT), validOnly);
        }

        /// <summary>
        /// Skips the reverse geocode because the caller already supplies the time zone.
        /// </summary>
        internal List<ConstraintLinks> GetConstraints(LatLon latLon, bool validOnly, TimeZone timeZone)
        {
            if (!(this.InternalRoute is LocalRoute))
            {
                return new List<ConstraintLinks>();
            }
            return (this.InternalRoute as LocalRoute).GetConstraints(latLon, timeZone, validOnly);
        }

        public void CreateConstraint(ulong fromLink, ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc)
        {
            // Goes to the picked engine only, unlike FromXml, which always loads constraints into
            // the local engine.
            this.InternalRoute.CreateConstraint(fromLink, linkids, length, startLoc, firstInterLoc, endLoc);
        }

        /// <summary>
        /// Returns the speed limit for a link, using the last computed directions to decide which
        /// direction to look up. Each time the link appears in the directions, it is classed as
        /// travelled forward or backward against the link's own point order. The scan stops once
        /// both directions have been seen. Works in local mode only.
        /// </summary>
        [Obsolete("Use public double GetVehicleSpeedLimit(LatLon location, ulong linkId, SpeedUnit units)")]
        public double GetVehicleSpeedLimit(StreetLink link, SpeedUnit units)
        {
            Pair<LatLon, LatLon> pair;
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }
            LocalRoute internalRoute = this.InternalRoute as LocalRoute;
            if (internalRoute == null)
            {
                throw new NotSupportedException("GetVehicleSpeedLimit is only supported in local mode");
            }
            Directions directions = internalRoute.directions;
            double num = -1.0;
            double num2 = -1.0;
            bool flag = false;
            bool flag2 = false;
            // At least two points are needed, because GetFromAndTo reads the first two or the last
            // two path points.
            if ((directions != null) && (directions.Points.Length > 1))
            {
                DirectionLink[] directionLinks = directions.GetDirectionLinks();
                for (int i = 0; i < directionLinks.Length; i++)
                {
                    if (link.LinkId == directionLinks[i].LinkId)
                    {
                        pair = GetFromAndTo(directionLinks, i, directions.Points);
                        if (IsTravellingForward(link, pair.first, pair.second))
                        {
                            flag = true;
                            if (flag2)
                            {
                                break;
                            }
                        }
                        else
                        {
                            flag2 = true;
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Only forward travel seen: just the forward limit is queried. Only backward seen:
            // just the backward limit. Both or neither seen (a link absent from the directions):
            // both are queried.
            if (flag || !flag2)
            {
                num = this.GetVehicleSpeedLimitMph(link, true);
            }
            if (flag2 || !flag)
            {
                num2 = this.GetVehicleSpeedLimitMph(link, false);
            }
            double inputSpeedMph = -1.0;
            // -1 marks a direction that is unset or was not queried. For example, forward 30 mph
            // and backward -1 gives 30. Forward 30 and backward 45 gives 30, the stricter limit.
            if (num == -1.0)
            {
                inputSpeedMph = num2;
            }
            else if (num2 == -1.0)
            {
                inputSpeedMph = num;
            }
            else
            {
                inputSpeedMph = Math.Min(num, num2);
            }
            return MathUtil.ConvertUnits(inputSpeedMph, SpeedUnit.MilesPerHour, units);
        }

        /// <summary>
        /// Returns two points that bracket a link along the path, so its travel direction can be
        /// judged. The first link uses the path's first two points, and the last link uses the
        /// path's last two. An inner link uses the previous link's last point and the next link's
        /// first point. A single-link path takes the first branch, because index 0 is tested first.
        /// </summary>
        internal static Pair<LatLon, LatLon> GetFromAndTo(DirectionLink[] linksTaken, int indexOfLinkTaken, LatLon[] points)
        {
            LatLon from;
            LatLon to;
            if (indexOfLinkTaken == 0)
            {
                from = points[0];
                to = points[1];
            }
            else if (indexOfLinkTaken == (linksTaken.Length - 1))
            {
                from = points[points.Length - 2];
                to = points[points.Length - 1];
            }
            else
            {
                from = linksTaken[indexOfLinkTaken - 1].LastPoint;
                to = linksTaken[indexOfLinkTaken + 1].FirstPoint;
            }
            return new Pair<LatLon, LatLon>(from, to);
        }

        /// <summary>
        /// Judges direction from the point indices that MathUtil.Distance reports for the from and
        /// to points. A lower from index means travel follows the link's point order; for example,
        /// indices 2 and 5 give true. When both points map to the same index, travel counts as
        /// forward if the from point is nearer that vertex, for example 10 m against 40 m.
        /// </summary>
        internal static bool IsTravellingForward(StreetLink link, LatLon firstPoint, LatLon lastPoint)
        {
            int num;
            int num2;
            MathUtil.Distance(link.Points, out num, firstPoint);
            MathUtil.Distance(link.Points, out num2, lastPoint);
            if (num == num2)
            {
                return (link.Points[num].DistanceTo(firstPoint, DistanceUnit.METERS) < link.Points[num].DistanceTo(lastPoint, DistanceUnit.METERS));
            }
            return (num < num2);
        }

        /// <summary>
        /// The caller gives the direction, so no directions are consulted.
        /// </summary>
        internal double GetVehicleSpeedLimit(StreetLink link, SpeedUnit units, bool forwards)
        {
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }
            if (!(this.InternalRoute is LocalRoute))
            {
                throw new NotSupportedException("GetVehicleSpeedLimit is only supported in local mode");
            }
            return MathUtil.ConvertUnits(this.GetVehicleSpeedLimitMph(link, forwards), SpeedUnit.MilesPerHour, units);
        }

        /// <summary>
        /// Finds the link by id near a location, instead of needing a StreetLink object. Works in
        /// local mode only.
        /// </summary>
        public double GetVehicleSpeedLimit(LatLon location, ulong linkId, SpeedUnit units)
        {
            if (!(this.InternalRoute is LocalRoute))
            {
                throw new NotSupportedException("GetVehicleSpeedLimit is only supported in local mode");
            }
            return MathUtil.ConvertUnits(this.GetVehicleSpeedLimitMph(location, linkId), SpeedUnit.MilesPerHour, units);
        }

        /// <summary>
        /// Asks GBMarshalHelper for the one-direction limit on the link's id and number, using this
        /// route's vehicle, CurrentTime and the default regional profile. The result is converted
        /// to mph and passed through ReturnNegativeSpeedIfUnset.
        /// </summary>
        private double GetVehicleSpeedLimitMph(StreetLink link, bool forwards)
        {
            SpeedLimit speedLimit = GBMarshalHelper.GetSpeedLimit(link.linkid, link.linkno, forwards, this.VehicleSpec, Zennetia.GeoBase.RegionalSpeedLimits.RegionalSpeedLimitProfile.Default, this.CurrentTime);
            double inputSpeedMph = MathUtil.ConvertUnits(speedLimit.Speed.Value, speedLimit.Speed.Units, SpeedUnit.MilesPerHour);
            return this.ReturnNegativeSpeedIfUnset(inputSpeedMph);
        }

        /// <summary>
        /// Queries links in a bounding box that holds just the location, and keeps those with the
        /// given id. A two-way link ('B') is read forwards only when the location equals its first
        /// point. A one-way 'F' link is read forwards and a 'T' link backwards. Any other direction
        /// flag counts as found but not traversable. The result is the lowest limit among the
        /// matches.
        /// </summary>
        private double GetVehicleSpeedLimitMph(LatLon location, ulong linkId)
        {
            bool flag = false;
            bool flag2 = false;
            // Starts at double.MaxValue so that the first traversable match always sets the
            // minimum.
            double max = double.MaxValue;
            BoundingBox bounds = new BoundingBox();
            bounds.Add(location);
            foreach (StreetLink link in DataQuery.QueryLinks(bounds))
            {
                if (link.LinkId != linkId)
                {
                    continue;
                }
                flag = true;
                if (link.Flags.DIR_TRAVEL == 'B')
                {
                    flag2 = true;
                    max = Math.Min(max, this.GetVehicleSpeedLimitMph(link, link.FirstPoint == location));
                }
                else if ((link.Flags.DIR_TRAVEL == 'F') || (link.Flags.DIR_TRAVEL == 'T'))
                {
                    flag2 = true;
                    max = Math.Min(max, this.GetVehicleSpeedLimitMph(link, link.Flags.DIR_TRAVEL == 'F'));
                }
            }
            // Two separate errors: no link with that id at all, or matching links whose direction
            // flags allow no travel.
            if (!flag)
            {
                throw new StreetLinkNotFoundException("No StreetLink with the specified properties could be found");
            }
            if (!flag2)
            {
                throw new StreetLinkNotFoundException("The only StreetLink with the specified properties found was not traversable.");
            }
            return this.ReturnNegativeSpeedIfUnset(max);
        }

        /// <summary>
        /// Speeds above 1000 mph count as unset and come back as -1. For example, 1200 gives -1 and
        /// 65 stays 65.
        /// </summary>
        private double ReturnNegativeSpeedIfUnset(double inputSpeedMph)
        {
            if (inputSpeedMph > 1000.0)
            {
                return -1.0;
            }
            return inputSpeedMph;
        }

        internal RouteCalcInfo CalcInfo
        {
            get
            {
                // Local engine only: with the remote engine picked, the default value of
                // RouteCalcInfo is returned.
                if (this.InternalRoute is LocalRoute)
                {
                    return (this.InternalRoute as LocalRoute).CalcInfo;
                }
                return default(RouteCalcInfo);
            }
        }

        [DeclareNativeType("LinkDoneFunc")]
        internal delegate void LinkDone(LatLon start, LatLon end, uint mincost, uint astarcost, LinkCost cost, uint bitmask, uint universeId, bool specialcost);
    }
}
