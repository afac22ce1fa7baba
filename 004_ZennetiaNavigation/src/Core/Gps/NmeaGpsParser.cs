using System;
using System.Globalization;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>
    /// Reads NMEA 0183 sentences into a position: RMC (time, fix, place, speed in knots, course)
    /// and GGA (fix quality, satellites, dilution). Other sentences, and sentences whose checksum
    /// is wrong, leave the position as it is.
    /// </summary>
    public class NmeaGpsParser : IGpsParser
    {
        public void Parse(string gpsSentence, ref Position position)
        {
            if (string.IsNullOrWhiteSpace(gpsSentence)) return;
            var sentence = gpsSentence.Trim();
            var star = sentence.IndexOf('*');
            // Sentences without '$' are skipped. A checksum is checked only when a '*' follows the
            // start, so sentences without one are taken as they are.
            if (!sentence.StartsWith("$") || (star > 0 && !ChecksumMatches(sentence, star))) return;
            // The fields leave out the '$' and the checksum: "$GPRMC,a,b*hh" gives GPRMC, a and b.
            var fields = sentence.Substring(1, (star > 0 ? star : sentence.Length) - 1).Split(',');
            // The two-letter talker is dropped, so GPRMC, GNRMC and the like all read as RMC.
            var type = fields[0].Length >= 5 ? fields[0].Substring(2) : fields[0];
            // Shorter sentences are skipped, so the fixed field indexes below stay in range.
            if (type == "RMC" && fields.Length >= 9) ParseRmc(fields, ref position);
            else if (type == "GGA" && fields.Length >= 9) ParseGga(fields, ref position);
        }

        static bool ChecksumMatches(string sentence, int star)
        {
            byte sum = 0;
            // The XOR of every character between '$' and '*'. The two hex digits after '*' must
            // equal it, in either case.
            for (var i = 1; i < star; i++) sum ^= (byte)sentence[i];
            return star + 3 <= sentence.Length
                   && byte.TryParse(sentence.Substring(star + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var expected)
                   && expected == sum;
        }

        static void ParseRmc(string[] f, ref Position position)
        {
            var active = f[2] == "A";
            position.quality.indicators |= GpsQualityIndicators.Mode;
            if (!active)
            {
                position.quality.Mode = GpsFixType.FixNone;
                return;
            }
            // An active RMC raises no fix to 2D but keeps a 3D fix that GGA set.
            if (position.quality.Mode == GpsFixType.FixNone) position.quality.Mode = GpsFixType.FixType2d;
            position.location = new LatLon(Coordinate(f[3], f[4]), Coordinate(f[5], f[6]));
            position.speed = Number(f[7]);
            position.units = SpeedUnit.Knots;
            // An empty course keeps the last heading.
            position.heading = string.IsNullOrEmpty(f[8]) ? position.heading : Number(f[8]);
            // The date field is optional; without it the date is today's UTC date.
            position.time = Time(f[1], f.Length > 9 ? f[9] : null);
            position.TickCount = Environment.TickCount;
        }

        static void ParseGga(string[] f, ref Position position)
        {
            position.quality.indicators |= GpsQualityIndicators.Mode | GpsQualityIndicators.NumSats | GpsQualityIndicators.hdop;
            // GGA fix quality 0 or empty means no fix; any other value is taken as 3D.
            position.quality.Mode = f[6] == "0" || f[6] == string.Empty ? GpsFixType.FixNone : GpsFixType.FixType3d;
            // Unreadable numbers read as 0.
            position.quality.NumSats = (int)Number(f[7]);
            position.quality.hdop = Number(f[8]);
            if (position.quality.Mode != GpsFixType.FixNone && !string.IsNullOrEmpty(f[2]))
            {
                position.location = new LatLon(Coordinate(f[2], f[3]), Coordinate(f[4], f[5]));
            }
        }

        /// <summary>"ddmm.mmmm" (or "dddmm.mmmm") with its hemisphere, in degrees.</summary>
        static double Coordinate(string value, string hemisphere)
        {
            var raw = Number(value);
            // Example: "4807.038" N gives 48 + 7.038 / 60 = 48.1173 degrees. S and W negate the
            // result.
            var degrees = Math.Floor(raw / 100);
            var result = degrees + (raw - degrees * 100) / 60;
            return hemisphere == "S" || hemisphere == "W" ? -result : result;
        }

        static double Number(string value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0;

        static DateTime Time(string hhmmss, string ddmmyy)
        {
            var today = DateTime.UtcNow.Date;
            var date = ddmmyy != null && DateTime.TryParseExact(ddmmyy, "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d.Date : today;
            // A time that does not parse gives the current UTC time instead.
            return hhmmss != null && hhmmss.Length >= 6 && TimeSpan.TryParseExact(hhmmss.Substring(0, 6), "hhmmss", CultureInfo.InvariantCulture, out var time)
                ? DateTime.SpecifyKind(date + time, DateTimeKind.Utc) : DateTime.UtcNow;
        }
    }
}
