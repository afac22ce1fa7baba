using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>The icon (under textures/) a POI type shows with; the types a truck looks for have their own.</summary>
    public static class PoiUIHelper
    {
        static readonly Dictionary<PoiType, string> Icons = new Dictionary<PoiType, string>
        {
            { PoiType.PetrolStation, "poi_fuel" },
            { PoiType.TruckStop, "poi_truck_stop" },
            { PoiType.RestArea, "poi_rest_area" },
            { PoiType.WeighStation, "poi_weigh_station" },
            { PoiType.ParkingLot, "poi_parking" },
            { PoiType.ParkingGarage, "poi_parking" },
            { PoiType.Restaurant, "poi_food" },
            { PoiType.CoffeeShop, "poi_food" },
            { PoiType.HotelMotel, "poi_hotel" },
            { PoiType.CarRepair, "poi_repair" },
            { PoiType.Hospitals, "poi_hospital" },
            { PoiType.ATM, "poi_atm" },
            { PoiType.Bank, "poi_atm" },
        };

        /// <summary>Every POI type's icon; the other types show the general POI icon.</summary>
        public static readonly IReadOnlyDictionary<PoiType, string> PoiTypeToImageMap =
            Enum.GetValues(typeof(PoiType)).Cast<PoiType>().Distinct()
                .ToDictionary(type => type, type => Icons.TryGetValue(type, out var icon) ? icon : "poi_other");

        public static string GetIconImageName(PoiType poiType) => PoiTypeToImageMap[poiType] + ".png";
    }
}
