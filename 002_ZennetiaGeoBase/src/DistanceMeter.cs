/*
 * Sums path length over a sequence of points. Each added point contributes its distance from the
 * previous one; the total is kept in radians and converted to the requested unit only when read. A
 * point added while the stored last point is not valid only becomes the anchor and adds no
 * distance.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    public class DistanceMeter
    {
        /// <summary>
        /// Running total in radians, the unit Add passes to DistanceTo; Distance converts it on
        /// read.
        /// </summary>
        double deltadist;
        LatLon pLast;

        public DistanceMeter(LatLon d,double f)
        {
            pLast = d;
            deltadist = f;
        }

        public DistanceMeter()
        {}

        public void Add(LatLon newPt)
        {
            if (pLast.IsValid)
            {
                double deltaStep = pLast.DistanceTo(newPt, DistanceUnit.RADIANS);
                deltadist += deltaStep;
            }
            pLast = newPt;
        }

        public void AddPoints(IList<LatLon> newPoints)
        {
            foreach (LatLon iter in newPoints)
            {
                Add(iter);
            }
        }

        /// <summary>
        /// Throw away all accumulated distance and the last point.
        /// </summary>
        public void ClearFull()
        {
            deltadist = 0;
            pLast = new LatLon();
        }

        /// <summary>
        /// Zeroes the total but keeps the last point, so the next Add still measures from it.
        /// </summary>
        public void ClearDelta()
        {
            deltadist = 0;
        }

        /// <summary>
        /// Returns the total distance in the given unit.
        /// </summary>
        public double Distance(DistanceUnit u)
        {
            return MathUtil.DistToUnits(deltadist, u);
        }

        public double Miles
        {
            get
            {
                return Distance(DistanceUnit.MILES);
            }
        }

        /// <summary>
        /// Builds a new meter from the current anchor and total; later Add or Clear calls on either
        /// meter leave the other's total unchanged.
        /// </summary>
        public DistanceMeter Clone()
        {
            return new DistanceMeter(pLast, deltadist);
        }
    }
}
