using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Zennetia.Navigation.CustomMarkerSearch
{
    /// <summary>A category of the fleet's markers (head office, fuel stations...).</summary>
    public class MarkerCategory
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>The main category it belongs to (the marker search looks by these).</summary>
        [JsonProperty("mainCategory")]
        public string MainCategory { get; set; }

        [JsonProperty("type")]
        public CustomMarkerTypes Type { get; set; }
    }

    /// <summary>The fleet's marker categories.</summary>
    public class MarkerCategories
    {
        public MarkerCategories(IEnumerable<MarkerCategory> categories)
        {
            Categories = categories?.ToList() ?? new List<MarkerCategory>();
        }

        public IReadOnlyList<MarkerCategory> Categories { get; }

        public string[] MainCategories => Categories.Select(c => c.MainCategory).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToArray();
    }
}
