/*
 * A layered graph of region names for one country keeps one node list per administrative level. It
 * is built from paths that run from the most local subregion up to the country. AddRegionPath
 * places each path's names into fixed level slots and links each node to the next node of the path
 * through its Children. Nodes are reused by name, so paths sharing a region share its node, and
 * all paths end at the single country node on the last level. Optional fakezip numbers are
 * recorded on each node of a path, and FinalizeConstruction must run after the last path to fill
 * in normalized names.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding{
    internal class RegionGraph
    {
        private int _subregionLevels;
        private int _regionLevels;
        private int _numberOfOmittedRegions;
        private RegionNode _countryNode;
        private List<List<RegionNode>> _regionLevelNodes = new List<List<RegionNode>>();

        /// <summary>
        /// Level 0 is the most local level, where every path starts.
        /// </summary>
        public List<RegionNode> TopLevelNodes
        {
            get { return _regionLevelNodes[0]; }
        }

        public int SubregionLevels
        {
            get { return _subregionLevels; }
        }

        public int RegionLevels
        {
            get { return _regionLevels; }
        }

        /// <summary>
        /// Children holds nodes of the next, coarser level that follow this node in some path, so a
        /// node can branch toward several parents.
        /// </summary>
        internal class RegionNode
        {
            public string Name;
            public string LowerName;
            public int RegionLevel;
            public List<RegionNode> Children;
            public Set<uint> Fakezips;
        }

        /// <summary>
        /// Levels are indexed with subregions first, then regions, then the country. RegionLevel is
        /// shifted so that the first region level equals numberOfOmittedRegions. With 1 subregion
        /// level, 2 region levels and none omitted, nodes get levels -1, 0 and 1, and the country
        /// gets 2.
        /// </summary>
        public RegionGraph(int subregionLevels, int regionLevels, Country country, int numberOfOmittedRegions = 0)
        {
            _subregionLevels = subregionLevels;
            _regionLevels = regionLevels;
            _numberOfOmittedRegions = numberOfOmittedRegions;
            int levelCount = subregionLevels + regionLevels + 1;
            for (int i = 0; i < levelCount; i++)
            {
                _regionLevelNodes.Add(new List<RegionNode>());
            }
            string countryName = CountryToString.ToNormalizedString(country);
            _countryNode = new RegionNode
            {
                Name = countryName,
                RegionLevel = regionLevels + numberOfOmittedRegions,
                Children = new List<RegionNode>(),
                Fakezips = new Set<uint>()
            };
            _regionLevelNodes[levelCount - 1].Add(_countryNode);
        }

        /// <summary>
        /// Nodes created by AddRegionPath have no LowerName until this runs. The country node is
        /// included because it sits on the last level.
        /// </summary>
        public void FinalizeConstruction()
        {
            int levelCount = _subregionLevels + _regionLevels + 1;
            for (int level = 0; level < levelCount; level++)
            {
                foreach (RegionNode node in _regionLevelNodes[level])
                {
                    node.LowerName = AutocompleteGeocoder.NormalizeQueryString(node.Name, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
                }
            }
        }

        /// <summary>
        /// uint.MaxValue stands for "no fakezip", so nothing is recorded.
        /// </summary>
        public void AddRegionPath(string[] subregions, string[] regions)
        {
            AddRegionPath(subregions, regions, uint.MaxValue);
        }

        public void AddRegionPath(string[] subregions, string[] regions, uint fakezip)
        {
            string[] allRegions = CreateRegionsList(subregions, regions);
            // At level 0, currentNodes is the level list itself, which is why a new level-0 node
            // is added to levelNodes only.
            List<RegionNode> currentNodes = _regionLevelNodes[0];
            for (int regionLevel = 0; regionLevel < allRegions.Length; regionLevel++)
            {
                if (_regionLevelNodes.Count <= regionLevel)
                {
                    _regionLevelNodes.Add(new List<RegionNode>());
                }
                List<RegionNode> levelNodes = _regionLevelNodes[regionLevel];
                string regionName = allRegions[regionLevel];
                RegionNode node = currentNodes.Find(n => n.Name == regionName);
                if (node != null)
                {
                    currentNodes = node.Children;
                }
                else
                {
                    // When the name is not among the previous node's children, the rest of this
                    // level is searched. A region already reached by another path is then linked
                    // in rather than duplicated. The search is skipped when the level list is no
                    // longer than currentNodes.
                    if (regionLevel > 0 && levelNodes.Count > currentNodes.Count)
                    {
                        node = levelNodes.Find(n => n.Name == regionName);
                        if (node != null)
                        {
                            currentNodes.Add(node);
                            currentNodes = node.Children;
                        }
                    }
                    if (node == null)
                    {
                        node = new RegionNode
                        {
                            Name = regionName,
                            RegionLevel = regionLevel - _subregionLevels + _numberOfOmittedRegions,
                            Children = new List<RegionNode>(),
                            Fakezips = new Set<uint>()
                        };
                        if (regionLevel > 0)
                        {
                            currentNodes.Add(node);
                        }
                        levelNodes.Add(node);
                        currentNodes = node.Children;
                        // Only a newly created node in the last slot needs the country link;
                        // reused nodes received it when they were created.
                        if (regionLevel == allRegions.Length - 1)
                        {
                            currentNodes.Add(_countryNode);
                        }
                    }
                }
                if (fakezip != uint.MaxValue)
                {
                    node.Fakezips.Add(fakezip);
                }
            }
            if (fakezip != uint.MaxValue)
            {
                _countryNode.Fakezips.Add(fakezip);
            }
        }

        /// <summary>
        /// Subregions are right-aligned into the first _subregionLevels slots, and regions follow
        /// directly after them. Example: with 2 subregion and 2 region levels, subregions ["x"] and
        /// regions ["a","b"] give [null, "x", "a", "b"]. Unfilled slots stay null, and
        /// AddRegionPath matches null like any other name.
        /// </summary>
        private string[] CreateRegionsList(string[] subregions, string[] regions)
        {
            string[] allRegions = new string[_subregionLevels + _regionLevels];
            int offset = _subregionLevels - subregions.Length;
            for (int i = 0; i < subregions.Length; i++)
            {
                allRegions[i + offset] = subregions[i];
            }
            offset += subregions.Length;
            for (int i = 0; i < regions.Length; i++)
            {
                allRegions[i + offset] = regions[i];
            }
            return allRegions;
        }
    }
}
