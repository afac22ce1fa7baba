using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Flags for the country file layout; several may be combined.
    /// </summary>
    [Flags]
    [MakeNativeEnum("countryfilestructure.h", "CountryFileStructure", "")]
    public enum CountryFileStructure
    {
        [CustomNativeName("CFSDefault", true)]
        Default         		        = 0,

        FullStateNames      		    = 1,

        /// <summary>
        /// The postcode index is in the string table in the OTHER file
        /// </summary>
        PCStringFollow              	= 1 << 1,   // 2
        /// <summary>
        /// tri (16 bits)
        /// </summary>
        HasRealZips                 	= 1 << 3,   // 8

        /// <summary>
        /// = 8 + 4, postcode index is in the OTHER file
        /// </summary>
        PCIntFollow                 	= HasRealZips | (1 << 2),      // 12
        /// <summary>
        /// PCIntFollow already includes the HasRealZips bit, so testing for HasRealZips is also
        /// true for it.
        /// </summary>
        NoStateNames                	= 1 << 4,   // 16

        /// <summary>
        /// Country has two bytes denoting the number of regions encoded in its regions.h file.
        /// </summary>
        HasRegionCount                  = 1 << 5,

        /// <summary>
        /// The three RegionCountPlus bits form a 3-bit field selected by RegionCountMask (7
        /// &lt;&lt; 6).
        /// </summary>
        RegionCountPlus1            	= 1 << 6,
        RegionCountPlus2            	= 1 << 7,
        RegionCountPlus4           	    = 1 << 8,
        RegionCountMask             	= 7 << 6,

        /// <summary>
        /// lots of full postcodes
        /// </summary>
        PCFullLookaside             	= 1 << 9,
        /// <summary>
        /// Bit 10; bit 9 is PCFullLookaside.
        /// </summary>
        HasPCSuffix                 	= 1 << 10,

        HasSubregionCount               = 1 << 11,
    }
}
