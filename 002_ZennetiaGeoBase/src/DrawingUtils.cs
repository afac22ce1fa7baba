/*
 * Extension helpers for screen-space geometry: a bounds test with an optional margin,
 * component-wise PointF arithmetic and conversions, and a sequence thinner that keeps every
 * (n+1)th item and then the last one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.GeoBase
{
    internal static class DrawingUtils
    {
        /// <summary>
        /// Inclusive on every edge, and buffer widens each side: with buffer 5 on a 100×50 size, X
        /// from -5 to 105 passes.
        /// </summary>
        public static bool Contains(this Size size, PointF point, float buffer = 0)
        {
            return point.X >= -buffer && point.Y >= -buffer && point.X <= size.Width  + buffer
                                                             && point.Y <= size.Height + buffer;
        }

        public static PointF Plus(this PointF point, PointF other)
        {
            return new PointF(point.X + other.X, point.Y + other.Y);
        }

        public static PointF Minus(this PointF point, PointF other)
        {
            return new PointF(point.X - other.X, point.Y - other.Y);
        }

        public static PointF Times(this PointF point, float scalar)
        {
            return new PointF(point.X * scalar, point.Y * scalar);
        }

        public static Point ToPoint(this PointF point)
        {
            // Rounds instead of truncating; Math.Round rounds midpoints to even, so 2.5 becomes 2.
            return new Point((int)Math.Round(point.X), (int)Math.Round(point.Y));
        }

        public static PointD ToPointD(this PointF point)
        {
            return new PointD(point.X, point.Y);
        }

        public static IEnumerable<T> TakeOneIn<T>(this IEnumerable<T> collection, int n) {
            var enumerator = collection.GetEnumerator();
            // Starting at n makes the first item always yielded, after which i restarts at 0.
            var i = n;
            bool isEmpty = true;
            T last = default(T);
            while (enumerator.MoveNext()) {
                isEmpty = false;
                last = enumerator.Current;
                // Yields when the pre-increment count equals n. With n = 2 over 0,1,2,3,4, this
                // yields 0 and 3, then 4 from the final step.
                if(i++ == n) {
                    i = 0;
                    yield return enumerator.Current;
                }
            }
            // An empty input yields nothing.
            if(!isEmpty) {
                yield return last;
            }
        }
    }
}
