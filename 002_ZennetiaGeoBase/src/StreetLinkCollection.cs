/*
 * Holds street links in an ArrayList and treats them as a geofence. Contains reverse-geocodes a
 * point and accepts it only when the nearest link is in the collection and the point lies within a
 * width that depends on the lane count. BoundingBox covers every point of every held link.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase
{
	using GeoFence;

    public class StreetLinkCollection : ICollection, IGeoFence
    {
        private ArrayList _links;

		public StreetLinkCollection(StreetLink[] l)
		{
			// ArrayList copies the array's elements, so later changes to the passed array do not
			// affect the collection.
			_links = new ArrayList(l);
		}

        public void Add(StreetLink l)
        {
            _links.Add(l);
        }

        public void AddRange(StreetLink[] l)
        {
            _links.AddRange(l);
        }

        public void Clear()
        {
            _links.Clear();
        }

        public bool IsSynchronized
        {
            get { return _links.IsSynchronized; }
        }

        public int Count
        {
            get { return _links.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            _links.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return _links.SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return _links.GetEnumerator();
        }

        public bool Contains(LatLon point)
        {
            // A null result, meaning no link was found for the point, counts as outside.
            var reverseGeoCode = GeoCoder.ReverseGeoCodeFull(point);
            if (reverseGeoCode == null)
                return false;

            foreach (StreetLink link in _links)
            {
                // Membership uses the found link's Equals, so a LocalStreetLink matches another
                // with the same linkid and linkno.
                if (reverseGeoCode.StreetLink.Equals(link))
                {
                    var dist = new DistanceMeter(point, 0);
                    dist.Add(reverseGeoCode.Intersection);
                    double distancePastLink = dist.Distance(DistanceUnit.METERS);
                    int bufferSizeMeters;
                    const int bufferSizeWaysMeters = 5;
                    const int centerSize = 10;

                    // Figure out the width of the street.
                    var laneCats = reverseGeoCode.StreetLink.Flags.LANE_CAT - '0';
                    // LANE_CAT is a digit character. For example '2' gives 2 lanes, so the buffer
                    // is 10 + 5 × 2 × 2 = 30 meters, and a point less than 30 meters from the
                    // intersection returned by the reverse geocode is inside.
                    bufferSizeMeters = centerSize + bufferSizeWaysMeters*laneCats*2;

                    if (distancePastLink < bufferSizeMeters)
                    {
                        return true;
                    }

                }
            }

            return false;
        }

        public BoundingBox BoundingBox
        {
            get
            {
                // An empty collection returns a BoundingBox with no points added.
                var bounds = new BoundingBox();
                foreach (StreetLink link in _links)
                    foreach (var point in link.Points)
                        bounds.Add(point);

                return bounds;
            }
        }
    }
}
