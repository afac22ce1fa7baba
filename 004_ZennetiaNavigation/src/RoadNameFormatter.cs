using System;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation
{
    /// <summary>How road names read in the guidance: a highway with its local name as "highway / name".</summary>
    public static class RoadNameFormatter
    {
        /// <summary>"highway / name", or the one of them there is (once when both are the same).</summary>
        public static string JoinHighwayAndName(string highwayNumber, string primaryName)
        {
            if (string.IsNullOrWhiteSpace(highwayNumber)) return primaryName ?? string.Empty;
            if (string.IsNullOrWhiteSpace(primaryName) || string.Equals(highwayNumber, primaryName, StringComparison.OrdinalIgnoreCase)) return highwayNumber;
            return highwayNumber + " / " + primaryName;
        }

        /// <summary>The first of a street's names (GeoBase joins alternative names with ';').</summary>
        public static string ReformatHighwayRoad(string street)
        {
            if (string.IsNullOrWhiteSpace(street)) return string.Empty;
            return street.Split(';')[0].Trim();
        }

        /// <summary>
        /// An instruction naming the street a step leads onto names it with its highway as well.
        /// </summary>
        public static string ReformatInstruction(string highwayNumber, string primaryName, string instruction, string street)
        {
            if (string.IsNullOrEmpty(instruction) || string.IsNullOrWhiteSpace(highwayNumber) || string.IsNullOrWhiteSpace(street)) return instruction;
            if (instruction.IndexOf(highwayNumber, StringComparison.OrdinalIgnoreCase) >= 0) return instruction;
            var at = instruction.IndexOf(street, StringComparison.Ordinal);
            if (at < 0) return instruction;
            return instruction.Substring(0, at) + JoinHighwayAndName(highwayNumber, primaryName) + instruction.Substring(at + street.Length);
        }

        /// <summary>The highway of a step, or empty.</summary>
        public static string GetHighwayName(NavDirection direction)
        {
            return direction?.HighwayNumber ?? string.Empty;
        }
    }
}
