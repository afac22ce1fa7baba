/*
 * Allocator identifiers, each stored as the code of one character, so Routing is 'R' (82) while
 * Repository is 'r' (114). Case matters: R and r, P and p, D and d, T and t and others name
 * different allocators.
 */
namespace Zennetia.GeoBase.Internal
{
    [MakeNativeEnum("allocatorType.h", "AllocatorType", "AllocatorType")]
    public enum AllocatorType
    {
        /// <summary>
        /// Pick an unused character for a new member; a repeated one still compiles and makes two
        /// names share one value.
        /// </summary>
        Default         = '*',
        FragmentHeap    = 'F',

        // Routing
        Routing                         = 'R',
        RoutingAppearance               = 'A',
        RoutingSuperleg                 = 'S',
        RoutingInterReset               = 'i',
        RoutingInterResetFull           = 'I',
        LinkEdits                       = 'L',

        Mapper	                        = 'M',
        Matrix	                        = 'X',
        DataQuery                       = 'Q',
        ReverseGeoCode                  = 'G',
        Temporary                       = 'T',
        PngCache                        = 'P',
        PngCacheDecoder                 = 'd',

        Repository						= 'r',

        // if streeting is on, this allocator will contain all the memory used by teh street features for a map
        PageCache                       = 'p',
        DDGC                            = 'D',
        Traffic                         = 't',
        GBPager                         = 'g',
        ForwardGeocoder                 = 'f',
        QueryStreets                    = 'q',

    }
}
