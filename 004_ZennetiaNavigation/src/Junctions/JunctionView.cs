/*
 * Turns junction records into the data needed to draw a junction view and its sign.
 * GenericJunctionView is filled from one CSV row and works out which "MULTI_ARROWS." and "TUNNELS"
 * graphic ids to show or hide from its road side, its IsMdps flag and its tunnel flags.
 * JunctionSVGInfo.FromJunction combines those id lists with image paths built for a portrait
 * aspect and for its reciprocal landscape aspect. AspectRatios picks, from a set of AspectRatio
 * values, the one whose number in Ratios is closest to a requested width/height ratio. The set can
 * come from the subdirectory names of a path or from plain ratio strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Zennetia.GeoBase;
using Zennetia.RoutingService;
using Mirabex.Util;
using Zennetia.Navigation.ScaleableVectorGraphics;

namespace Zennetia.Navigation.Junctions
{
    public class JunctionSVGInfo
    {
        public LatLon End { get; protected set; }
        public LatLon Start { get; protected set; }

        public string SignFilenamePortrait { get; protected set; }
        public string SignFilenameLandscape { get; protected set; }

        public string ViewFilenamePortrait { get; protected set; }
        public string ViewFilenameLandscape { get; protected set; }

        /// <summary>
        /// Only the portrait files are checked. The view must exist, and the sign must either exist
        /// or have a blank name; FromJunction leaves the name empty when SignPath yields nothing.
        /// </summary>
        public bool ImageFilesAreReady
        {
            get
            {
                return File.Exists(ViewFilenamePortrait) &&
                       (string.IsNullOrWhiteSpace(SignFilenamePortrait) || File.Exists(SignFilenamePortrait));
            }
        }

        public string[] ViewHighlights { get; protected set; }
        public string[] ViewHidden { get; protected set; }

        public ulong Incoming { get; protected set; }
        public ulong Outgoing { get; protected set; }

        public LatLon[] Points { get; protected set; }

        public Junction Junction { get; protected set; }

        protected JunctionSVGInfo()
        {
        }

        /// <summary>
        /// The landscape aspect is the reciprocal of the portrait one, so 0.75 gives 1.333… for the
        /// landscape paths.
        /// </summary>
        static public JunctionSVGInfo FromJunction(Junction junction, string signAsRealDir, string junctionViewDir, double screenAspectPortrit)
        {
            var screenAspectLandscape  = 1.0d/screenAspectPortrit;
            // The highlights are the arrow for the chosen side plus "TUNNELS" when either link is
            // a tunnel, for example "MULTI_ARROWS.RIGHT" and "TUNNELS".
            var allHighlights = junction.JunctionView.ImportantArrows.
                Concat(junction.JunctionView.VisibleTunnels).
                ToList();

            // This stays empty when SignPath returns nothing, and ImageFilesAreReady reads an
            // empty sign name as "no sign required".
            string signFilenamePortrait = string.Empty;
            junction.SignPath(signAsRealDir, screenAspectPortrit).IfSome(filename => signFilenamePortrait = filename);

            string signFilenameLandscape = string.Empty;
            junction.SignPath(signAsRealDir, screenAspectLandscape).IfSome(filename => signFilenameLandscape = filename);

            var toReturn = new JunctionSVGInfo()
            {
                Junction = junction,
                Start = junction.Start,
                Incoming = (ulong)junction.JunctionView.OriginLinkId,
                Outgoing = (ulong)junction.JunctionView.DestinationLinkId,
                End = junction.End,

                ViewFilenamePortrait = junction.ViewPath(junctionViewDir, screenAspectPortrit),
                ViewFilenameLandscape = junction.ViewPath(junctionViewDir, screenAspectLandscape),

                SignFilenamePortrait = signFilenamePortrait,
                SignFilenameLandscape = signFilenameLandscape,

                ViewHighlights = allHighlights.ToArray(),
                ViewHidden = junction.JunctionView.IgnoredArrows.ToArray(),

                Points = junction.Points
            };
            return toReturn;
        }

        public override string ToString()
        {
            return string.Format("[JunctionSVGInfo: Start={0}, End={1}, Incoming={2}, Outgoing={3}]", Start, End, Incoming, Outgoing);
        }

    }



    public static class AspectRatios
    {
        /// <summary>
        /// FindBestMatch returns this when the candidate list is empty.
        /// </summary>
        public static AspectRatio DefaultAspectRatio = AspectRatio.ASPECT_RATIO_3x4;

        public static double GetDefaultAspect()
        {
            // This equals Ratios[ASPECT_RATIO_3x4], the ratio of DefaultAspectRatio.
            return 0.75;
        }

        /// <summary>
        /// This is a settable delegate, so callers can replace the directory scan used by
        /// FindBestMatch(string, double).
        /// </summary>
        public static System.Func<string, System.Collections.Generic.List<AspectRatio>> GetAvailableRatiosFunc =
            (path) => GetAvailableRatios(path);

        public static AspectRatio FindBestMatch(string path, double idealRatio)
        {
            return FindBestMatch(GetAvailableRatiosFunc(path), idealRatio);
        }

        /// <summary>
        /// The first candidate seeds the result, and a later one replaces it only when strictly
        /// closer, so ties keep the earlier value. For an ideal of 0.7 with [3x5, 3x4], the gaps
        /// are 0.1 and 0.05, so 3x4 wins. Each candidate must be a key in Ratios, or the lookup
        /// throws.
        /// </summary>
        public static AspectRatio FindBestMatch(System.Collections.Generic.IEnumerable<AspectRatio> available, double idealRatio)
        {
            var bestMatch = DefaultAspectRatio;
            bool first = true;
            foreach (var avail in available)
            {
                if (first)
                {
                    first = false;
                    bestMatch = avail;
                }
                else
                {

                    if (System.Math.Abs(Ratios[avail] - idealRatio) <
                        System.Math.Abs(Ratios[bestMatch] - idealRatio))
                    {
                        bestMatch = avail;
                    }
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Each string such as "16x9" is parsed as "ASPECT_RATIO_16x9", and strings that do not
        /// parse are skipped. The prefix is stripped from the result, so the answer is "16x9". If
        /// nothing parses, the default gives "3x4".
        /// </summary>
        public static string RecommendedAspectRatioString(System.Collections.Generic.IEnumerable<string> availableRatioStrings, double screenAspect)
        {
            var available = new System.Collections.Generic.List<AspectRatio>();
            foreach (var hmm in availableRatioStrings)
            {
                AspectRatio ratio;
                if (Enum.TryParse("ASPECT_RATIO_" + hmm, out ratio))
                {
                    available.Add(ratio);
                }
            }

            return FindBestMatch(available, screenAspect).ToString().Substring("ASPECT_RATIO_".Length);
        }


        public static System.Collections.Generic.Dictionary<AspectRatio, double> Ratios =
            new System.Collections.Generic.Dictionary<AspectRatio, double>
            {
                {AspectRatio.ASPECT_RATIO_16x9, 16d/9d},
                {AspectRatio.ASPECT_RATIO_3x4, 3d/4d},
                {AspectRatio.ASPECT_RATIO_3x5, 3d/5d},
                {AspectRatio.ASPECT_RATIO_4x3, 4d/3d},
                {AspectRatio.ASPECT_RATIO_5x3, 5d/3d},
            };

        /// <summary>
        /// A subdirectory counts only when its whole name parses as an AspectRatio member, such as
        /// "ASPECT_RATIO_4x3". A missing path gives an empty list, so FindBestMatch falls back to
        /// the default.
        /// </summary>
        private static System.Collections.Generic.List<AspectRatio> GetAvailableRatios(string path)
        {
            var toReturn = new System.Collections.Generic.List<AspectRatio>();
            if (System.IO.Directory.Exists(path))
            {
                foreach (var directory in System.IO.Directory.GetDirectories(path))
                {
                    AspectRatio ratio = AspectRatios.DefaultAspectRatio;
                    if (Enum.TryParse(System.IO.Path.GetFileName(directory), out ratio))
                    {
                        toReturn.Add(ratio);
                    }
                }
            }

            return toReturn;
        }
    }

    /// <summary>
    /// Holds one CSV row of junction view data. Its computed properties turn Side, IsMdps and the
    /// tunnel flags into the graphic ids that FromJunction marks as highlighted or hidden.
    /// </summary>
    public class GenericJunctionView
    {
        public int DecisionPointId;
        public int OriginLinkId;
        public int DestinationLinkId;
        public bool IsRamp, IsBifurcation, IsDestinationControlledAccess;
        public string Filename;
        public RoadSide Side;
        public int SignDest;
        public int JvOrigin;

        public Zennetia.GeoBase.Country? Country;

        public string GmsSvg;

        public string GmsTemplate;

        public Zennetia.GeoBase.LatLon Location;
        public bool IsMdps;
        public bool IsMdpsAnApproximation;

        public bool IsOriginLinkTunnel;
        public bool IsDestinationLinkTunnel;

        public double OriginBearing;
        public double DestinationBearing;

        public int DecisionPoint2Id;

        public bool IsOriginCA;

        /// <summary>
        /// These are the only accepted SIDE values; any other value makes the lookup in FromCSV
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, RoadSide>
            _sides = new System.Collections.Generic.Dictionary<string, RoadSide>
            {
                                     {"L", RoadSide.Left},
                                     {"M", RoadSide.Middle},
                                     {"R", RoadSide.Right}
            };

        private static readonly System.Collections.Generic.IList<RoadSide>
          _sdpsSides = new RoadSide[] { RoadSide.Left, RoadSide.Right };
        private static readonly System.Collections.Generic.IList<RoadSide>
            _mdpsSides = new RoadSide[] { RoadSide.Left, RoadSide.Middle, RoadSide.Right };

        /// <summary>
        /// When IsMdps is set, Left, Middle and Right apply; otherwise only Left and Right apply.
        /// </summary>
        public System.Collections.Generic.IEnumerable<RoadSide> AvailableSides { get { return IsMdps ? _mdpsSides : _sdpsSides; } }
        /// <summary>
        /// With IsMdps false and Side Right, this yields Left. A Middle side without IsMdps yields
        /// both Left and Right.
        /// </summary>
        public System.Collections.Generic.IEnumerable<RoadSide> InvalidSides
        {
            get { return AvailableSides.Except(new[] { Side }); }
        }

        private static readonly string _arrowPrefix = "MULTI_ARROWS.";

        /// <summary>
        /// Each id is the prefix plus the upper-cased side name, for example "MULTI_ARROWS.LEFT".
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> IgnoredArrows
        {
            get { return InvalidSides.Select(side => _arrowPrefix + side.ToString().ToUpper()); }
        }

        public System.Collections.Generic.IEnumerable<string> ImportantArrows
        {
            get
            {
                yield return _arrowPrefix + Side.ToString().ToUpper();
            }
        }

        /// <summary>
        /// This yields "TUNNELS" once if either link is a tunnel, and otherwise yields nothing.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> VisibleTunnels
        {
            get
            {
                if (IsDestinationLinkTunnel || IsOriginLinkTunnel)

                    yield return "TUNNELS";
            }
        }

        /// <summary>
        /// The filename gets "GJV_" prepended before it goes to DataSetInfo.ParseFileName.
        /// </summary>
        public static GenericJunctionView FromCSV(CSVEntry entry, Zennetia.GeoBase.Country country)
        {
            var toReturn = new GenericJunctionView
            {
                DecisionPointId = entry.ReadInt("DP_NODE_ID"),
                OriginLinkId = entry.ReadInt("ORIGINATING_LINK_ID"),
                DestinationLinkId = entry.ReadInt("DEST_LINK_ID"),

                IsRamp = entry.ReadBool("RAMP"),
                IsBifurcation = entry.ReadBool("BIF"),
                IsDestinationControlledAccess = entry.ReadBool("CA"),

                Filename = DataSetInfo.ParseFileName("GJV_" + entry.ReadString("FILENAME")),

                Side = _sides[entry.ReadString("SIDE")],

                SignDest = entry.ReadInt("SIGN_DEST"),
                JvOrigin = entry.ReadInt("JV_ORIGIN"),

                Country = country,
                GmsSvg = entry.ReadString("GMS_SVG"),
                GmsTemplate = entry.ReadString("GMS_TEMPLATE"),
                Location = new Zennetia.GeoBase.LatLon(entry.ReadDouble("LATITUDE"), entry.ReadDouble("LONGITUDE")),

                IsMdps = entry.ReadBool("MDPS"),
                IsMdpsAnApproximation = entry.ReadBool("MDPS_APPROX"),

                IsOriginLinkTunnel = entry.ReadBool("TUNNEL_ORIGIN_LINK"),
                IsDestinationLinkTunnel = entry.ReadBool("TUNNEL_DEST_LINK"),

                OriginBearing = entry.ReadDouble("ORIGIN_BEARING"),
                DestinationBearing = entry.ReadDouble("DEST_BEARING"),

                DecisionPoint2Id =  string.IsNullOrWhiteSpace(entry.ReadString("DP2_NODE_ID")) ?
                    -1 : entry.ReadInt("DP2_NODE_ID"),

                IsOriginCA = entry.ReadBool("ORIGIN_CA")
            };


            return toReturn;
        }
    }
}
