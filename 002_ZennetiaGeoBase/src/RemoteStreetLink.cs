/*
 * Rebuilds a street link on the receiving side of serialization: StreetLink.GetObjectData tags its
 * data with this type, so the serializer creates a RemoteStreetLink through the empty constructor
 * and then Deserialize copies each named value into private fields. Every override afterwards just
 * returns those stored values, so nothing is looked up again after Deserialize, and the getters
 * return defaults or null until it has run. The time zone is fixed rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Zennetia.GeoBase
{
    using Routing;
    using Repositories;
    using Internal;

    [Unobfuscated]
    class RemoteStreetLink
        : StreetLink
    {
        RouteFlag   _flags;
        ulong       _linkId;
        int         _lAddrNRef;
        int         _lAddrRef;
        string      _lzip = String.Empty;
        string[]    _names;
        LatLon[]    _points;
        int         _rAddrNRef;
        int         _rAddrRef;
        string      _rzip = String.Empty;
        Street      _street;
        int         _zEnd;
        int         _zStart;
        LinkExtraData _extraData;

        string      _vendor;

        /// <summary>
        /// Default Constructor for <see cref="SurrogateSelector"/>
        /// </summary>
        public RemoteStreetLink() { }

        /// <summary>
        /// Reads the array stored under infoKey as T[]. When serializedAs is T[], it first tries a
        /// direct read and, if that read throws InvalidCastException, retries as object[].
        /// Otherwise, such as "Names" which is always passed as object[], it reads an object[] and
        /// copies it element by element into a new T[]. Array.CopyTo casts each element, so an
        /// element that is not a T throws instead of being skipped.
        /// </summary>
        private T[] ConvertDeserializedArray<T>(SerializationInfo info, string infoKey, Type serializedAs)
        {
            T[] arr = null;
            if (serializedAs == typeof(T[]))
            {
                try
                {
                    arr = (T[])info.GetValue(infoKey, typeof(T[]));
                }
                catch (InvalidCastException)
                {
                    serializedAs = typeof(object[]);
                }
            }

            if (arr == null)
            {
                // Doing this conversion ourselves is more efficient.
                object[] tmpArr = (object[])info.GetValue(infoKey, serializedAs);

                arr = new T[tmpArr.Length];
                tmpArr.CopyTo(arr, 0);
            }

            return arr;
        }

        /// <summary>
        /// Performs the deserialization of the street link information from a stream.
        /// Called by the runtime Serializer in the SerializationSurrogate.
        /// </summary>
        /// <param name="info">Where to deserialize values from.</param>
        /// <param name="context">The defined context of the deserialization.</param>
        public void Deserialize(SerializationInfo info, StreamingContext context, bool latLonArrayAsObject)
        {
            // The keys read here match those written by StreetLink.GetObjectData. Plain GetValue
            // and GetInt32 calls throw if their key is missing, while the TryGetOptionalValue
            // reads leave the field at its current value.
            _flags = (RouteFlag)info.GetValue("Flags", typeof(RouteFlag));
            _lAddrNRef = info.GetInt32("LAddrNRef");
            _lAddrRef = info.GetInt32("LAddrRef");
            _names = ConvertDeserializedArray<string>(info, "Names", typeof(object[]));

            // The caller chooses whether the points were stored as an object[] or as a LatLon[],
            // and ConvertDeserializedArray reads them in that form.
            Type latLonArrayType = latLonArrayAsObject ? typeof(object[]) : typeof(LatLon[]);
            _points = ConvertDeserializedArray<LatLon>(info, "Points", latLonArrayType);

            _rAddrNRef = info.GetInt32("RAddrNRef");
            _rAddrRef = info.GetInt32("RAddrRef");
            _street = (Street)info.GetValue("Street", typeof(Street));
            _zEnd = info.GetInt32("Z_End");
            _zStart = info.GetInt32("Z_Start");
            // linkid and linkno are inherited fields, and StreetLink.GetHashCode combines them, so
            // restoring them keeps the hash of the copy equal to the hash of the sent link.
            linkid = (FeatureInfo)info.GetValue("linkid", typeof(FeatureInfo));
            linkno = info.GetUInt32("linkno");
            // A missing "LinkId" leaves _linkId at 0, and missing postcodes keep the String.Empty
            // initial values.
            SurrogateHelper.TryGetOptionalValue<ulong>(info, "LinkId", ref _linkId);
            _extraData = (LinkExtraData)info.GetValue("ExtraData", typeof(LinkExtraData));
            _vendor = info.GetString("Vendor");
            SurrogateHelper.TryGetOptionalValue<string>(info, "LPostcode", ref _lzip);
            SurrogateHelper.TryGetOptionalValue<string>(info, "RPostcode", ref _rzip);
        }

        public override int TimeZoneNum
        {
            // 255 is the value that LocalStreetLink.TimeZone treats as GMT, which matches the
            // fixed TimeZone below.
            get { return 255; }
        }

        public override Zennetia.GeoBase.TimeZone TimeZone
        {
            get { return Zennetia.GeoBase.TimeZone.GMT; }
        }

        public override RouteFlag Flags
        {
            get { return _flags; }
        }
        public override ulong LinkId
        {
            get { return _linkId; }
        }

        public override int LAddrNRef
        {
            get { return _lAddrNRef; }
        }

        public override int LAddrRef
        {
            get { return _lAddrRef; }
        }

        public override string LPostcode
        {
            get { return _lzip; }
        }

        public override string RPostcode
        {
            get { return _rzip; }
        }

        public override string[] Names
        {
            get { return _names; }
        }

        public override LatLon[] Points
        {
            get { return _points; }
        }

        public override int RAddrNRef
        {
            get { return _rAddrNRef; }
        }

        public override int RAddrRef
        {
            get { return _rAddrRef; }
        }

        public override Street Street
        {
            get { return _street; }
        }

        public override int Z_End
        {
            get { return _zEnd; }
        }

        public override int Z_Start
        {
            get { return _zStart; }
        }

        public override bool Equals(object obj)
        {
            // StreetLink does not override Equals, so this is reference equality: two deserialized
            // copies of the same link are not equal even though their hash codes match.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public override LinkExtraData ExtraData
        {
            get { return _extraData; }
        }

        public override string Vendor
        {
            get { return _vendor; }
        }
    }
}
