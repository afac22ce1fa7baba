/*
 * Holds GPS quality readings, where the indicators flags mark which other fields carry values;
 * Equals requires matching flags and compares only the flagged fields.
 */
namespace Zennetia.GeoBase.Navigation
{
    public struct GpsQuality
    {
        /// <summary>
        /// Bit flags selecting which fields below are meaningful and compared by Equals.
        /// </summary>
        public GpsQualityIndicators indicators;
        public int NumSats;
        public GpsFixType Mode;
        public double hdop;
        public double pdop;
        public double vdop;

        public override bool Equals(object obj)
        {
            if (!(obj is GpsQuality))
            {
                return false;
            }
            GpsQuality other = (GpsQuality)obj;
            // Unequal flag sets end the comparison here, so later checks can test only this
            // instance's flags.
            if (indicators != other.indicators)
            {
                return false;
            }
            if ((indicators & GpsQualityIndicators.NumSats) != 0 && NumSats != other.NumSats)
            {
                return false;
            }
            if ((indicators & GpsQualityIndicators.Mode) != 0 && Mode != other.Mode)
            {
                return false;
            }
            // Exact double comparison, so hdop 1.2 against 1.2000001 is unequal, and a flagged NaN
            // makes Equals false.
            if ((indicators & GpsQualityIndicators.hdop) != 0 && hdop != other.hdop)
            {
                return false;
            }
            if ((indicators & GpsQualityIndicators.pdop) != 0 && pdop != other.pdop)
            {
                return false;
            }
            if ((indicators & GpsQualityIndicators.vdop) != 0 && vdop != other.vdop)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
