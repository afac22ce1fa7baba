namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Numbered feature levels; the values are stored data, so keep them fixed and add new ones at
    /// the end.
    /// </summary>
    [Unobfuscated]
    enum Features
    {
        /// <summary>
        /// Baseline level.
        /// </summary>
        Release_3_0                                         = 0,        
        /// <summary>
        /// Adds in track entries, header names, colours and a version number to the end of the file
        /// </summary>
        RouteHighlightData                                  = 1,
        RouteMatrixConstraints                              = 2,
        TimeAndDistanceLimits                               = 3,
        /// <summary>
        /// DDGC will collate into streets instead of just adding individual locations
        /// </summary>
        DDGCStreetCollating                                 = 4,
        ModalReverseGC                                      = 5,
        SubregionSearch                                     = 6,

        /// <summary>
        /// Position Prediction is available (gb_geocode_predict_position and gb_geocode_predict_time)
        /// </summary>
        Release_3_5                                         = 7,
        
        /// <summary>
        /// Case numbers are used as they stand; their order follows these values, not the case
        /// numbers.
        /// </summary>
        Case_4799                                           = 8,
        Case_5176                                           = 9,
        Case_5296                                           = 10,
        Case_969                                            = 11,
        Case_4928                                           = 12,
        Case_5338                                           = 13,
        Case_4709                                           = 14,
        Case_5793                                           = 15,
        /// <summary>
        /// Values after Case_5793 continue in order from 16.
        /// </summary>
        WaypointRoutes                                      = 16,
        WaypointNavigation                                  = 17,
        GenericEnumUtils                                    = 18,
        Case_6875_6893                                      = 19,
        Case_7401                                           = 20
    }
}
