/*
 * Holds an empty MapServerChangedEvent marker type and MapUtil, which has two stateless helpers.
 * One wraps a bearing into the range from 0 up to but not including 360. The other turns a
 * semicolon-separated list of zoom, width and optional gap-width entries into LineAttribute values
 * and drops malformed entries without any error.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Zennetia.Navigation.Comms.Http;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.Mapping
{
    public class MapServerChangedEvent
    {
        public MapServerChangedEvent()
        {

        }
    }

    public static class MapUtil
    {
        /// <summary>
        /// Adds or subtracts whole turns, so -90 becomes 270, 725 becomes 5 and 360 becomes 0.
        /// </summary>
        public static double NormalizeBearing(double bearing)
        {
            var result = bearing;
            while (result >= 360d)
            {
                result -= 360.0;
            }
            while (result < 0d)
            {
                result += 360.0;
            }
            return result;
        }

        public static ImmutableList<LineAttribute> GetLineAttributes(string str)
        {
            var attributes = new List<LineAttribute>();
            var tuples = str.Split(';');
            foreach (string tuple in tuples)
            {
                var items = tuple.Split(',');
                // Entries with fewer than two comma-separated items are skipped, including the
                // empty piece after a trailing semicolon. Items beyond the third are ignored.
                if (items.Length < 2)
                {
                    continue;
                }
                
                var success = false;
                var zoomLevel = 0.0;
                var width = 0.0;
                var gapWidth = 0.0;
                if (double.TryParse(items[0].Trim(), out zoomLevel) && double.TryParse(items[1].Trim(), out width))
                {
                    if (items.Length > 2)
                    {
                        // A third item that does not parse drops the whole entry. With only two
                        // items the gap width stays 0. Example: "10,2;14,4,1;x,3" gives (10,2,0)
                        // and (14,4,1).
                        if (double.TryParse(items[2].Trim(), out gapWidth))
                        {
                            success = true;
                        }
                    }
                    else
                    {
                        success = true;
                    }
                }

                if (success)
                {
                    var attribute = new LineAttribute
                    {
                        ZoomLevel = zoomLevel,
                        Width = width,
                        LineGapWidth = gapWidth
                    };
                    attributes.Add(attribute);
                }
            }
            return attributes.ToImmutableList();
        }
    }
}
