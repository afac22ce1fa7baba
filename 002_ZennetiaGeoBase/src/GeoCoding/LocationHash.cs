/*
 * Packs a geographic cell into one 32-bit value: the constructors set the top two bits as a
 * header, bits 26–29 hold how many quadrants are in use, and bits 0–25 hold up to 13 two-bit
 * quadrant choices, with the first choice in the highest pair. Each choice halves the current
 * latitude and longitude range, starting from the whole world. The point constructor writes all 13
 * choices, and BoundingBox replays the choices to rebuild the cell. Union keeps the leading
 * quadrants two hashes share, which drives Contains and the bounding-box constructor, and the
 * distance methods read one axis bit per quadrant to measure how far apart cells are in log steps.
 */
using Zennetia.GeoBase.Geocoding;
using System;

namespace Zennetia.GeoBase.Geocoding
{
    internal struct LocationHash
    {
        public uint Hash;

        private const int HeaderShift = 30;
        private const uint HeaderValue = 3;
        private const uint Header = HeaderValue << HeaderShift;

        private const int MaskShift = 26;
        private const uint MaskMask = 15u << MaskShift;

        private const int MaxQuadrants = 13;

        private const uint QuadrantMask = 3;
        private const uint LatMask = 2;
        private const uint LonMask = 1;

        public LocationHash(BoundingBox bbox)
        {
            // The enclosing cell is the common quadrant prefix of the two corners, so a box that
            // straddles an early midline collapses to few quadrants or to the whole world.
            var hash1 = new LocationHash(bbox.P1);
            var hash2 = new LocationHash(bbox.P2);
            Hash = hash1.Union(hash2).Hash;
        }

        public BoundingBox BoundingBox
        {
            get
            {
                var result = new BoundingBox
                    {
                        P1 = new LatLon(-90, -180),
                        P2 = new LatLon(90, 180),
                    };

                // With zero quadrants the loop does not run and the result stays the full world
                // box.
                for (int i = 0; i < NumQuadrants; i++)
                {
                    bool topSide, rightSide;
                    GetQuadrant(i, out topSide, out rightSide);

                    if (topSide)
                    {
                        result.P1.Lat = (result.P1.Lat + result.P2.Lat)/2;
                    }
                    else
                    {
                        result.P2.Lat = (result.P1.Lat + result.P2.Lat)/2;
                    }

                    if (rightSide)
                    {
                        result.P1.Lon = (result.P1.Lon + result.P2.Lon)/2;
                    }
                    else
                    {
                        result.P2.Lon = (result.P1.Lon + result.P2.Lon)/2;
                    }
                }

                return result;
            }
        }

        public LocationHash(LatLon location)
        {
            Hash = Header;

            double top = -90;
            double bottom = 90;
            double left = -180;
            double right = 180;

            // A value lying exactly on a midline goes to the lower or left half, because the tests
            // use a strict greater-than. Example for lat 45, lon 90: the first step has both
            // midpoints at 0, so it stores 3. The second step has midLat 45 and midLon 90, so it
            // stores 0.
            for (int i = 0; i < MaxQuadrants; i++)
            {
                double midLat = (top + bottom)/2;
                double midLon = (left + right)/2;

                bool isTop = location.Lat > midLat;
                bool isRight = location.Lon > midLon;

                if (isTop) top = midLat;
                else bottom = midLat;

                if (isRight) left = midLon;
                else right = midLon;

                SetQuadrant(i, isTop, isRight);
            }

            // The count is written last, because the constructor started from Header, whose count
            // bits are zero.
            NumQuadrants = 13;
        }

        public LocationHash(uint hash)
        {
            // OR-ing in Header means a raw value without the header bits still compares equal to
            // one built from a point.
            Hash = hash | Header;
        }

        public static LocationHash WholeWorld
        {
            get { return new LocationHash(Header); }
        }

        public static LocationHash Empty
        {
            // Hash 0 lacks the header bits that every constructor sets, so Empty never equals a
            // hash built through a constructor.
            get { return new LocationHash {Hash = 0}; }
        }

        public static bool operator ==(LocationHash hash1, LocationHash hash2)
        {
            return hash1.Equals(hash2);
        }

        public static bool operator !=(LocationHash hash1, LocationHash hash2)
        {
            return !hash1.Equals(hash2);
        }

        public override bool Equals(object obj)
        {
            if (obj is LocationHash)
            {
                var hash = (LocationHash) obj;
                // The comparison covers the whole word, count bits included, so two cells with the
                // same quadrant bits but different counts are unequal.
                return Hash.Equals(hash.Hash);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (int) Hash;
        }

        public bool Contains(LocationHash other)
        {
            // Containment holds when this cell has no more quadrants and the shared prefix with
            // the other cell is this cell itself.
            return NumQuadrants <= other.NumQuadrants && Equals(Union(other));
        }

        public LocationHash Union(LocationHash other)
        {
            uint accumulator = Hash ^ other.Hash;
            int currentShift = (MaxQuadrants - 1)*2;
            uint quadsToUse = 0;
            uint minQuadrants = Math.Min(NumQuadrants, other.NumQuadrants);

            // Walks the quadrants from the first (shift 24) downward, stopping at the first
            // differing pair or at the smaller count. Example: two 13-quadrant hashes that agree
            // on 5 quadrants stop with quadsToUse 5 and currentShift 14.
            while (currentShift >= 0 && quadsToUse < minQuadrants)
            {
                uint diff = (accumulator >> currentShift) & QuadrantMask;
                if (diff != 0) break;

                currentShift -= 2;
                quadsToUse++;
            }

            var result = new LocationHash(Hash);
            uint resetMask = 0;
            // Clears every quadrant pair from the first unshared one down to shift 0, so the
            // result holds only this hash's shared prefix.
            for (; currentShift >= 0; currentShift -= 2)
            {
                resetMask += QuadrantMask << currentShift;
            }
            result.Hash &= ~resetMask;
            result.NumQuadrants = quadsToUse;

            return result;
        }

        private void GetQuadrant(int quadrant, out bool topSide, out bool rightSide)
        {
            // Quadrant 0 sits at shift 24 and quadrant 12 at shift 0; within each pair, bit 1 is
            // the top side and bit 0 is the right side.
            int shift = (MaxQuadrants - quadrant - 1)*2;
            uint value = (Hash >> shift) & QuadrantMask;

            topSide = (value & LatMask) != 0;
            rightSide = (value & LonMask) != 0;
        }

        private void SetQuadrant(int quadrant, bool topSide, bool rightSide)
        {
            int shift = (MaxQuadrants - quadrant - 1)*2;
            uint value = (uint) ((topSide ? 2 : 0) + (rightSide ? 1 : 0)) << shift;

            // The old pair is cleared before the OR, so a quadrant can be rewritten.
            Hash &= ~(QuadrantMask << shift);
            Hash |= value;
        }

        public uint NumQuadrants
        {
            get { return (Hash & MaskMask) >> MaskShift; }
            // The four bits hold 0 to 15; the code only stores counts up to 13.
            private set
            {
                Hash &= ~MaskMask;
                Hash |= (value << MaskShift);
            }
        }

        public static uint LogDistanceBetweenLocations(LocationHash hash1, LocationHash hash2, uint distanceThreshold)
        {
            if (hash1.NumQuadrants < hash2.NumQuadrants) //Reverse order so horiz/vertDist are from perspective of quad 2.
            {
                var swap = hash1;
                hash1 = hash2;
                hash2 = swap;
            }

            // Bit 25 is the top-side bit of quadrant 0 and bit 24 is its right-side bit. horizDist
            // is therefore measured along the top-side bits without wrap, and vertDist along the
            // right-side bits with wrap.
            const uint startingBit = 1 << 25;
            var horizDist = Math.Max(distanceThreshold, DistanceBetweenLocations1D(hash1, hash2, startingBit, false)) - distanceThreshold;
            var vertDist = Math.Max(distanceThreshold, DistanceBetweenLocations1D(hash1, hash2, startingBit >> 1, true)) - distanceThreshold;

            // Each axis is reduced by the threshold and floored at 0. When one axis is 0 the other
            // is returned as is; otherwise the two are combined as a truncated Euclidean length.
            if (vertDist == 0 || horizDist == 0)
                return vertDist + horizDist;

            return (uint)Math.Sqrt(vertDist * vertDist + horizDist * horizDist);
        }

        public static uint DistanceBetweenLocations1D(LocationHash hash1, LocationHash hash2, uint currentBit, bool wraps)
        {
            uint accumulatorHash1 = 0;
            uint accumulatorHash2 = 0;

            uint maxAccumulator = 0;

            uint numQuadrantsHash1 = hash1.NumQuadrants;
            uint numQuadrantsHash2 = hash2.NumQuadrants;

            // Builds a cell index along one axis from one bit per quadrant. currentBit moves down
            // two bits each pass, to the same axis bit of the next quadrant.
            for (var i = 0; i < numQuadrantsHash1; i++)
            {
                // If hash2 runs out of quadrants while the prefixes still match, hash1 lies inside
                // hash2 on this axis and the distance is 0.
                if (i == numQuadrantsHash2 && accumulatorHash1 == accumulatorHash2)
                    return 0;

                accumulatorHash1 = (accumulatorHash1 << 1) + ((hash1.Hash & currentBit) > 0 ? 1u : 0u);

                if (i >= numQuadrantsHash2)
                {
                    // Past hash2's own quadrants, accumulatorHash2 is padded with 1s and
                    // maxAccumulator with 0s, so they become the highest and lowest index that
                    // hash2 covers at hash1's resolution.
                    accumulatorHash2 = (accumulatorHash2 << 1) + 1;
                    maxAccumulator <<= 1;
                }
                else
                {
                    accumulatorHash2 = (accumulatorHash2 << 1) + ((hash2.Hash & currentBit) > 0 ? 1u : 0u);
                    maxAccumulator = accumulatorHash2;
                }

                currentBit >>= 2;
            }

            // Example with 13 quadrants each: indexes 100 and 96 give direct 4.
            var direct = accumulatorHash1 > accumulatorHash2 ? accumulatorHash1 - accumulatorHash2 : maxAccumulator - accumulatorHash1;

            if (wraps)
            {
                // 2^n cells span one axis at n quadrants (8192 at 13); the other way round can be shorter
                // when wrapping is allowed.
                var wrappedDist = (1u << (int)numQuadrantsHash1) - (accumulatorHash1 > accumulatorHash2 ? accumulatorHash1 - maxAccumulator : accumulatorHash2 - accumulatorHash1);
                direct = Math.Min(direct, wrappedDist);
            }

            uint result = 0;
            // Counts the bit length of direct, so 4 gives 3 and 0 gives 0.
            while (direct > 0)
            {
                direct >>= 1;
                result++;
            }

            // Coarser hashes add 13 minus their quadrant count, which scales the result to
            // 13-quadrant resolution.
            return 13 - numQuadrantsHash1 + result;
        }
    }
}
