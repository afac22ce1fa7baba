namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Numeric order matters: the preferred types come before the NonPreferred ones at the end.
    /// </summary>
    internal enum IntersectionType
    {
        None,
        ExactPoint,                     // Additional information specifies the point's X and Y coordinates.
        HighwayExactPoint,              // Additional information specifies the point's X and Y coordinates.

        InterInter,                     // Intersection computed from two Streets.
        Roundabout,

        RampExit,                       // Exit from a highway to another road via a sloping road.
        RampEntry,                      // Exit from a road to a highway road via a sloping road.
        RampExactPoint,                 // Additional information specifies the point's X and Y coordinates.

        //Include new types above this line
        InterInterNonPreferred,          // Same as InterInter but without preffered prefix types
        /// <summary>
        /// New types must go above InterInterNonPreferred so the NonPreferred entries stay last.
        /// </summary>
        RampExitNonPreferred,            // Same as RampExit but without preffered prefix types
        RampEntryNonPreferred
    }
}
