/*
 * Presents a native array of LinkInfo records as an indexable, enumerable set of traffic items,
 * and lets callers write a speed back into each record. TrafficRequest holds only the pointer and
 * the count, and builds a TrafficRequestItem on each index access. Each item reads its fields
 * straight from its record, so both classes stay usable only while that memory does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Traffic
{
    unsafe class TrafficRequest : ITrafficRequest
    {
        private LinkInfo* linkInfos;
        private int numLinkInfos;

        internal TrafficRequest(LinkInfo* linkInfos, int numLinkInfos)
        {
            this.linkInfos = linkInfos;
            this.numLinkInfos = numLinkInfos;
        }

        public int Count
        {
            get { return numLinkInfos; }
        }

        public ITrafficItem this[int iLink]
        {
            get
            {
                if (iLink < 0 || iLink >= numLinkInfos)
                    throw new IndexOutOfRangeException();

                // Each access allocates a new item over the same record, so two reads of one index
                // give distinct objects that share data.
                return new TrafficRequestItem(&linkInfos[iLink]);
            }
        }

        #region IEnumerable<ITrafficItem> Members

        public IEnumerator<ITrafficItem> GetEnumerator()
        {
            for (int iLink = 0; iLink < this.Count; iLink++)
                yield return this[iLink];
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }

    unsafe class TrafficRequestItem : ITrafficItem
    {
        private LinkInfo* link;

        internal TrafficRequestItem(LinkInfo* link)
        {
            this.link = link;
        }

        #region ITrafficItem Members

        public Street Street
        {
            get { return GBMarshalHelper.QueryStreet(link->offset); }
        }

        public UInt32 LinkNumber
        {
            get { return link->linkNo; }
        }

        public StreetLink StreetLink
        {
            get { return LocalStreetLink.GetStreetLink(link->offset, link->linkNo); }
        }

        public UInt64 LinkId
        {
            get { return link->linkId; }
        }

        public TrafficDirectionType Direction
        {
            get { return link->direction; }
        }

        public string TMC
        {
            get
            {
                // Only the first slot is read, and zero there counts as no code, so a link without
                // TMC data yields null.
                if (link->tmcs.FixedElementField != 0)
                    return LinkIdToTMC.UnPackTMC(link->tmcs.FixedElementField);
                return null;
            }
        }

        public string[] TMCs
        {
            get
            {
                // The codes fill the 16-slot buffer from the start; the first zero ends them.
                var tmcs = new List<string>();
                uint* codes = &link->tmcs.FixedElementField;
                // The bound of 16 stops the loop when every slot is filled and no zero follows.
                for (int i = 0; i < 16 && codes[i] != 0; i++)
                    tmcs.Add(LinkIdToTMC.UnPackTMC(codes[i]));
                return tmcs.ToArray();
            }
        }

        public DateTime Time
        {
            get { return NativeRouting.ConvertRoutingTime(this.link->time); }
        }

        public TimeZone? TimeZone
        {
            get
            {
                // The TimeZone value is copied out of the record's optional pointer; IntPtr.Zero
                // maps to null.
                if (this.link->timeZonePtr != IntPtr.Zero)
                    return *(TimeZone*)this.link->timeZonePtr.ToPointer();
                return null;
            }
        }

        public void SetSpeed(double speed, SpeedUnit units)
        {
            // The int cast truncates toward zero, so a converted speed of 62.9 mph is stored as
            // 62.
            this.link->sourceTrafficSpeedMph = (int)MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
        }

        #endregion
    }
}
