/*
 * Read-only view of one search result: name, confidence, position, intersection and bounding box,
 * street number, region and subregion arrays, postcode, country, region level and address data.
 */
using System;
using Zennetia.GeoBase.Addresses;

namespace Zennetia.GeoBase.Geocoding
{
    public interface ISearchSuggestion
    {
        string Name { get; }

        double Confidence { get; }
        LatLon Location { get; }
        LatLon Intersection { get; }
        BoundingBox BoundingBox { get; }

        int StreetNumber { get; }
        String StreetNumberFull { get; }

        String[] Regions { get; }
        String[] Subregions { get; }
        String PostCode { get; }
        Country Country { get; }
        int RegionLevel { get; }
        IAddressData Address { get; }
      
        string ToString();
    }
}
