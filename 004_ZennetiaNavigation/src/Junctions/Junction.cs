using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.Navigation.Junctions;

namespace Zennetia.RoutingService
{
    /// <summary>
    /// A junction on the route with its generic junction view: where it starts and ends, its
    /// points, and the SVG files drawn for it.
    /// </summary>
    public class Junction
    {
        public GenericJunctionView JunctionView { get; set; }

        public LatLon Start { get; set; }

        public LatLon End { get; set; }

        public LatLon[] Points { get; set; }

        /// <summary>The view's SVG, in the directory's aspect-ratio folder nearest the screen's.</summary>
        public string ViewPath(string directory, double screenAspect) =>
            Path.Combine(directory, AspectRatios.FindBestMatch(directory, screenAspect).ToString(), JunctionView.Filename + ".svg");

        /// <summary>The sign-as-real SVG, when the view names one.</summary>
        public Option<string> SignPath(string directory, double screenAspect) =>
            string.IsNullOrWhiteSpace(JunctionView.GmsSvg)
                ? Option<string>.None
                : Path.Combine(directory, AspectRatios.FindBestMatch(directory, screenAspect).ToString(), DataSetInfo.ParseFileName(JunctionView.GmsSvg) + ".svg");
    }

    /// <summary>One row of a junction-view CSV file, read by column name.</summary>
    public class CSVEntry
    {
        readonly IDictionary<string, string> _fields;

        public CSVEntry(IDictionary<string, string> fields)
        {
            _fields = fields;
        }

        /// <summary>The column's text; empty when the row has no such column.</summary>
        public string ReadString(string column) => _fields.TryGetValue(column, out var value) && value != null ? value.Trim() : string.Empty;

        public int ReadInt(string column) => int.Parse(ReadString(column), CultureInfo.InvariantCulture);

        public double ReadDouble(string column) => double.Parse(ReadString(column), CultureInfo.InvariantCulture);

        /// <summary>"1", "Y" or "true" (any case) is true.</summary>
        public bool ReadBool(string column)
        {
            var value = ReadString(column);
            return value == "1" || value.Equals("Y", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Names of the files in a junction-view data set.</summary>
    public static class DataSetInfo
    {
        /// <summary>The bare name of a data set file: no folder, no extension.</summary>
        public static string ParseFileName(string name) => Path.GetFileNameWithoutExtension(name.Trim());
    }
}
