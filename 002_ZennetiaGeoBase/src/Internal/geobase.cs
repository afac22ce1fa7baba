namespace Zennetia.GeoBase.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters;
    using System.Text;

    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Serialization;
    using Zennetia.GeoBase.Routing;

    using Zennetia.GeoBase.GeoStream;
    using Zennetia.GeoBase.InternalAPI.Routing;

    public static class SurrogateHelper
    {
        public static Object CreateInstance(Type t)
        {
            // Non-public constructors are included so that types with a private parameterless
            // constructor can still be created.
            const BindingFlags tryPublicOrNonPublic = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

            // attempt to find constructor with no arguments, public or non-public
            var ctor = t.GetConstructor(tryPublicOrNonPublic, null, Type.EmptyTypes, null);

            // The result is null when the type has no parameterless constructor. Callers cast it
            // straight away.
            object instance = null;
            if (ctor != null)
            {
                instance = ctor.Invoke(null);
            }
            return instance;
        }

        /// <summary>
        /// When the member is absent, the SerializationException is swallowed and value keeps
        /// whatever the caller passed in, so the caller's initial value acts as the default.
        /// </summary>
        public static void TryGetOptionalValue<T>(SerializationInfo info, string name, ref T value)
        {
            try
            {
                value = (T)info.GetValue(name, typeof(T));
            }
            catch (SerializationException)
            {
            }
        }
    }

    public class ArrayListSurrogate : IJSONSerializationSurrogate
    {
        public void Serialize(Object obj, SerializationInfo info)
        {
            var list = (ArrayList)obj;

            // '_size' is written but not read back. Deserialize takes the count from '_items'
            // alone.
            info.AddValue("_size", list.Count);

            var objs = new Object[list.Count];
            list.CopyTo(objs, 0);

            info.AddValue("_items", objs);
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // expectedType must be ArrayList or a subclass with a parameterless constructor.
            var list = (ArrayList)SurrogateHelper.CreateInstance(expectedType);

            var objs = (Object[])info.GetValue("_items", typeof(Object[]));

            for (var i = 0; i < objs.Length; i++)
            {
                list.Add(objs[i]);
            }

            return list;
        }

        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    public class LatLonArraySurrogate : IJSONSerializationSurrogate
    {
        private LatLon[] ExpandLatLonsIntoArray(String jsonString, LatLon[] latLons)
        {
            var individualLatLons = jsonString.Split(new[] { ';' });
            // Serialize ends every entry with ';', so splitting always yields one extra empty
            // piece at the end, and the real entry count is the piece count minus one. For
            // example, "a;b;" splits into three pieces, which means two entries. If the string has
            // more entries than the declared '_length', it is rejected here rather than
            // overrunning the array.
            if (individualLatLons.Length - 1 > latLons.Length)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member '_values' holds more entries than '_length'.");
            }
            // If '_values' holds fewer entries than '_length', the remaining slots of the array
            // keep their default LatLon values.
            for (var i = 0; i < individualLatLons.Length - 1; i++)
            {
                latLons[i] = new LatLon(individualLatLons[i]);
            }
            return latLons;
        }

        public void Serialize(Object obj, SerializationInfo info)
        {
            var latlons = (LatLon[])obj;
            var sb = new StringBuilder();

            foreach (var currentLatLon in latlons)
            {
                // Each entry is written with its Z level, and the reader parses it back with the
                // LatLon string constructor.
                sb.Append(currentLatLon.ToStringWithZ());
                sb.Append(";");
            }

            // '_length' is written separately from the text so the reader can size the array
            // before parsing. It must equal the number of ';'-terminated entries in '_values'.
            info.AddValue("_length", latlons.Length);
            info.AddValue("_values", sb.ToString());
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var length = (Int32)info.GetValue("_length", typeof(Int32));
            var values = (String)info.GetValue("_values", typeof(String));
            // The checks reject a negative length and a missing string. They also reject a length
            // larger than the string's character count, so the array allocated below can never be
            // bigger than the input text. Each entry takes at least one character plus its ';', so
            // any valid length is at most the string length.
            if (length < 0 || values == null || length > values.Length)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member '_length' does not match '_values'.");
            }
            var latLons = new LatLon[length];
            ExpandLatLonsIntoArray(values, latLons);
            return latLons;
        }

        public Version MinVersion
        {
            get { return InternalJSONFormatter.MIN_VERSION_3_6_0_9; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Street"/>.
    /// </summary>
    public class StreetSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var streetObj = (Street)obj;
            // SetType makes the written type name RemoteStreet instead of the runtime Street type,
            // so readers rebuild a RemoteStreet.
            info.SetType(typeof(RemoteStreet));

            streetObj.GetObjectData(info, new StreamingContext());
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // A RemoteStreet is always built, whatever expectedType is.
            var retrieved = new RemoteStreet();
            retrieved.Deserialize(info, new StreamingContext());
            return retrieved;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    public class PathPointSurrogate : IJSONSerializationSurrogate
    {
        public void Serialize(Object obj, SerializationInfo info)
        {
            var pathPointObj = (InternalAPI.Routing.AccessPath.PathPoint)obj;

            info.AddValue("Point", pathPointObj.Point);
            info.AddValue("IsOnStreet", pathPointObj.IsOnStreet);
            info.AddValue("IsKeyPoint", pathPointObj.IsKeyPoint);
            info.AddValue("Type", pathPointObj.Type.ToString());

            // Link ids are written only for key points that lie on a street. Each one is written
            // only when it differs from OffStreetLinkId. Deserialize starts both ids at
            // OffStreetLinkId, so an omitted id reads back as the same value it had when it was
            // skipped.
            if (pathPointObj.IsKeyPoint && pathPointObj.IsOnStreet)
            {
                if (pathPointObj.PrevLinkID != Zennetia.GeoBase.Routing.Intersection.Link.OffStreetLinkId)
                {
                    info.AddValue("PrevLinkId", pathPointObj.PrevLinkID);
                }

                if (pathPointObj.NextLinkID != Zennetia.GeoBase.Routing.Intersection.Link.OffStreetLinkId)
                {
                    info.AddValue("NextLinkId", pathPointObj.NextLinkID);
                }
            }
        }

        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var pathEntryFound = false;
            var latLon = LatLon.Empty;

            var isOnStreetFound = false;
            var isKeyPointFound = false;
            var typeFound = false;

            var isOnStreet = false;
            var isKeyPoint = false;
            var type = InternalAPI.Routing.AccessPath.PathPoint.PointType.Control;
            // These two defaults must stay equal to the value Serialize leaves out. Otherwise an
            // omitted link id would not round-trip.
            var prevLinkId = Zennetia.GeoBase.Routing.Intersection.Link.OffStreetLinkId;
            var nextLinkId = Zennetia.GeoBase.Routing.Intersection.Link.OffStreetLinkId;
            var enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                if (entry.Name == "Point")
                {
                    latLon = (LatLon)entry.Value;
                    pathEntryFound = true;
                }
                else if (entry.Name == "IsOnStreet")
                {
                    isOnStreet = Convert.ToBoolean(entry.Value);
                    isOnStreetFound = true;
                }
                else if (entry.Name == "IsKeyPoint")
                {
                    isKeyPoint = Convert.ToBoolean(entry.Value);
                    isKeyPointFound = true;
                }
                else if (entry.Name == "Type")
                {
                    // Serialize writes the enum name via ToString, and the name is parsed back
                    // case-insensitively. An unknown name makes Enum.Parse throw.
                    type = (InternalAPI.Routing.AccessPath.PathPoint.PointType)Enum.Parse(typeof(InternalAPI.Routing.AccessPath.PathPoint.PointType), Convert.ToString(entry.Value), true);
                    typeFound = true;
                }
                else if (entry.Name == "PrevLinkId")
                {
                    prevLinkId = Convert.ToUInt64(entry.Value);
                }
                else if (entry.Name == "NextLinkId")
                {
                    nextLinkId = Convert.ToUInt64(entry.Value);
                }
            }

            // Point, IsOnStreet, IsKeyPoint and Type are required and are checked only after every
            // entry has been read, so the order of members in the input does not matter. The link
            // ids are optional.
            if (!pathEntryFound)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member 'Point' was not found.");
            }

            if (!isOnStreetFound)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member 'IsOnStreet' was not found.");
            }

            if (!isKeyPointFound)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member 'IsKeyPoint' was not found.");
            }

            if (!typeFound)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member 'Type' was not found.");
            }

            return new InternalAPI.Routing.AccessPath.PathPoint(type, latLon, isOnStreet, isKeyPoint, prevLinkId, nextLinkId);
        }

        public Version MinVersion
        {
            get { return InternalJSONFormatter.MIN_VERSION_4_3_0_0; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="LatLon"/>.
    /// </summary>
    public class LatLonSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var latlonObj = (LatLon)obj;
            // Lat and Lon are written through SerializeLat and SerializeLon rather than through
            // the Lat and Lon properties that Deserialize sets.
            info.AddValue("Lat", latlonObj.SerializeLat);
            info.AddValue("Lon", latlonObj.SerializeLon);
            // ZLevel is written only when non-zero. The reader sets ZLevel only when the member is
            // present, so a missing member leaves whatever value a new LatLon starts with.
            if (latlonObj.ZLevel != 0) info.AddValue("ZLevel", latlonObj.ZLevel);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var latlon = new LatLon();

            var latFound = false;
            var lonFound = false;

            var enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                if (entry.Name == "Lat")
                {
                    latlon.Lat = Convert.ToDouble(entry.Value);
                    latFound = true;
                }
                else if (entry.Name == "Lon")
                {
                    latlon.Lon = Convert.ToDouble(entry.Value);
                    lonFound = true;
                }
                else if (entry.Name == "ZLevel")
                {
                    latlon.ZLevel = Convert.ToUInt32(entry.Value);
                }
            }

            // Lat and Lon are required. ZLevel is optional.
            if (!latFound)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member 'Lat' was not found.");
            }

            if (!lonFound)
            {
                throw new Zennetia.GeoBase.Exceptions.SerializationException("Member 'Lon' was not found.");
            }

            return latlon;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Rectangle"/>.
    /// </summary>
    public class RectangleSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var rect = (System.Drawing.Rectangle)obj;
            info.AddValue("x", rect.X);
            info.AddValue("y", rect.Y);
            info.AddValue("width", rect.Width);
            info.AddValue("height", rect.Height);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // GetInt32 throws if any of the four members is missing.
            return new System.Drawing.Rectangle(info.GetInt32("x"), info.GetInt32("y"), info.GetInt32("width"), info.GetInt32("height"));
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Point"/>.
    /// </summary>
    public class PointSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var pt = (Point)obj;
            info.AddValue("x", pt.X);
            info.AddValue("y", pt.Y);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            return new Point(info.GetInt32("x"), info.GetInt32("y"));
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Hashtable"/>.
    /// </summary>
    public class HashtableSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var hashtable = (Hashtable)obj;

            // Each entry becomes a two-element array of key then value. The reader depends on that
            // order.
            var objs = new Object[hashtable.Count][];

            var i = 0;
            foreach (DictionaryEntry entry in hashtable)
            {
                objs[i] = new[] { entry.Key, entry.Value };
                i++;
            }

            info.AddValue("_items", objs);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var hashtable = (Hashtable)SurrogateHelper.CreateInstance(expectedType);

            var items = (Object[])info.GetValue("_items", typeof(Object[]));

            foreach (var item in items)
            {
                // Hashtable.Add throws on a duplicate key, so input with the same key twice fails
                // instead of keeping the last value.
                hashtable.Add(((Object[])item)[0], ((Object[])item)[1]);
            }

            return hashtable;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Dictionary{TKey,TValue}"/>.
    /// </summary>
    public class DictionarySurrogate<TKey, TValue> : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var dictionary = (Dictionary<TKey, TValue>)obj;

            var objs = new Object[dictionary.Count][];

            var i = 0;
            foreach (var entry in dictionary)
            {
                // Each entry is stored as a [key, value] pair, the same layout HashtableSurrogate
                // uses.
                objs[i] = new Object[] { entry.Key, entry.Value };
                i++;
            }

            info.AddValue(ItemsKey, objs);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            // This relies on expectedType having a parameterless constructor. CreateInstance
            // returns null when there is none.
            var dictionary = (Dictionary<TKey, TValue>)SurrogateHelper.CreateInstance(expectedType);

            var items = (Object[])info.GetValue(ItemsKey, typeof(Object[]));
            foreach (Object[] item in items)
            {
                // Each key and value is cast back to TKey and TValue. A duplicate key makes
                // Dictionary.Add throw.
                dictionary.Add((TKey)item[0], (TValue)item[1]);
            }

            return dictionary;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }

        private const string ItemsKey = "_items";
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="BoundingBox"/>.
    /// </summary>
    public class BoundingBoxSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var bb = (BoundingBox)obj;
            // The four values are in the fixed order P1 lat, P1 lon, P2 lat, P2 lon, and the
            // reader indexes them by position. Z levels are not carried.
            info.AddValue("_items", new Object[]
            {
                bb.P1.SerializeLat, bb.P1.SerializeLon,
                bb.P2.SerializeLat, bb.P2.SerializeLon
            });
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var bb = new BoundingBox();

            var items = (Object[])info.GetValue("_items", typeof(Object[]));
            // Unbox to known types first to avoid unboxing to double() from int()
            bb.P1 = new LatLon(Convert.ToDouble(items[0]), Convert.ToDouble(items[1]));
            bb.P2 = new LatLon(Convert.ToDouble(items[2]), Convert.ToDouble(items[3]));
            return bb;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="JSONObject"/>.
    /// </summary>
    public class JSONObjectSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var jsonObject = (JSONObject)obj;
            foreach (var item in jsonObject)
            {
                // Every key of the JSONObject becomes a member name as-is, so the output mirrors
                // the object's own keys.
                info.AddValue(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="JSONArray"/>.
    /// </summary>
    public class JSONArraySurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var jsonArray = (JSONArray)obj;
            var list = new List<Object>();
            foreach (var item in jsonArray)
            {
                list.Add(item);
            }

            info.AddValue("_items", list.ToArray());
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Exception"/>.
    /// </summary>
    public class ExceptionSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var ex = (Exception)obj;

            // SetType makes the written type ServerExceptionInfo, so the receiving side rebuilds
            // that class rather than the original exception type.
            info.SetType(typeof(ServerExceptionInfo));
            info.AddValue("Message", ex.Message);
            info.AddValue("Source", ex.Source);
            info.AddValue("RemoteStackTrace", ex.StackTrace);
            // Only the short type name is sent. GetRPCException compares it against a plain class
            // name.
            info.AddValue("OriginalExceptionType", ex.GetType().Name);
            // The inner exception is added as a value, so nested exceptions are written
            // recursively and arrive as nested ServerExceptionInfo objects.
            info.AddValue("InnerException", ex.InnerException);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Type"/>.
    /// </summary>
    public class TypeSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var type = (Type)obj;
            // Type.ToString gives the full name without the assembly, so Type.GetType on the
            // reader side returns null for types outside the calling assembly and mscorlib.
            info.AddValue("type", type.ToString());
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            return Type.GetType((String)info.GetValue("type", typeof(String)));
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Set"/>.
    /// </summary>
    public class SetSurrogate<T> : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var set = (Set<T>)obj;
            info.AddValue("values", set.ToArray());
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Retrieved"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var set = new Set<T>();

            var values = (Object[])info.GetValue("values", typeof(Object[]));

            var list = new List<T>();
            // Each element is cast to T, so an element of another type throws
            // InvalidCastException.
            foreach (T value in values)
            {
                list.Add(value);
            }

            set.AddRange(list);

            return set;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.MIN_VERSION_4_10_0_0; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="Route"/>.
    /// </summary>
    public class RouteSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var route = (Zennetia.GeoBase.Routing.Route)obj;

            info.AddValue("TrafficSource", route.TrafficSource);
            info.AddValue("VehicleSpec", route.VehicleSpec);
            info.AddValue("CurrentTime", route.CurrentTime);
            // The custom access keys are written both inside Strategy and as a separate string
            // array, and the reader applies the separate array on top of the strategy.
            info.AddValue("CustomRoutingAccessKeys", route.Strategy.CustomRoutingAccessKeys.ToArray());
            info.AddValue("Stops", route.Stops);
            info.AddValue("ContractionHierarchyServerHostName", route.ContractionHierarchyServerHostName);
            info.AddValue("ContractionHierarchyServerPort", route.ContractionHierarchyServerPort);
            info.AddValue("UseContractionHierarchies", route.UseContractionHierarchies);
            // The timeout is written as TotalMilliseconds, which is a double.
            info.AddValue("ContractionHierarchiesTimeout", route.ContractionHierarchiesTimeout.TotalMilliseconds);
            info.AddValue("ContractionHierarchyAllowDetour", route.ContractionHierarchyAllowDetour);
            info.AddValue("ContractionHierarchyAllowFallback", route.ContractionHierarchyAllowFallback);
            info.AddValue("ContractionHierarchiesClientProperties", route.ContractionHierarchiesClientProperties);
            info.AddValue("DirectionsCompletion", route.DirectionsCompletion);
            info.AddValue("End", route.End);
            info.AddValue("Start", route.Start);
            info.AddValue("Strategy", route.Strategy);
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="Zennetia.GeoBase.Routing.Route"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var route = new Zennetia.GeoBase.Routing.Route();

            var stopsFound = false;
            var startFound = false;
            var endFound = false;
            var strategyFound = false;
            var strategyCustomAccessKeys = new string[] { };

            var enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "VehicleSpec":
                        try
                        {
                            route.VehicleSpec = (VehicleSpec)entry.Value;
                        }
                        catch
                        {
                            route.VehicleSpec = default(VehicleSpec);
                        }
                        break;
                    case "CurrentTime":
                        try
                        {
                            var currentTime = (string)entry.Value;
                            // The literal "now" means the reader's local current time. Otherwise
                            // the string must match the sortable "s" or universal "u" format, with
                            // no zone read as UTC. For example, "2000-01-02 03:04:05Z" matches
                            // "u".
                            if (currentTime == "now")
                            {
                                route.CurrentTime = DateTime.Now;
                            }
                            else
                            {
                                route.CurrentTime = DateTime.ParseExact(currentTime, new[] { "u", "s" }, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
                            }
                        }
                        catch
                        {
                            // If the JSON reader already produced a DateTime, the string cast
                            // throws and the value is used directly. Anything else falls back to
                            // the current time.
                            if (entry.Value is DateTime)
                            {
                                route.CurrentTime = (DateTime)entry.Value;
                            }
                            else 
                            {
                                route.CurrentTime = DateTime.Now;
                            }
                        }
                        break;
                    case "TrafficSource":
                        try
                        {
                            route.TrafficSource = (string)entry.Value;
                        }
                        catch
                        {
                            route.TrafficSource = string.Empty;
                        }
                        break;
                    case "CustomRoutingAccessKeys":
                        try
                        {
                            var obj = (object[])entry.Value;
                            var keys = new List<string>();
                            foreach (var key in obj)
                            {
                                keys.Add((string)key);
                            }
                            strategyCustomAccessKeys = keys.ToArray();
                        }
                        catch
                        {
                            strategyCustomAccessKeys = new string[] { };
                        }
                        break;
                    case "Stops":
                        stopsFound = true;
                        try
                        {
                            var obj = (object[])entry.Value;
                            var stops = new List<RouteStop>();
                            foreach (var stop in obj)
                            {
                                stops.Add((RouteStop)stop);
                            }
                            route.Stops = stops.ToArray();
                        }
                        catch
                        {
                            route.Stops = new RouteStop[0];
                        }
                        break;
                    case "DirectionsCompletion":
                        try
                        {
                            route.DirectionsCompletion = (DirectionsCompletionRequest)entry.Value;
                        }
                        catch
                        {
                            route.DirectionsCompletion = null;
                        }
                        break;
                    case "ContractionHierarchyServerHostName":
                        try
                        {
                            route.ContractionHierarchyServerHostName = (string)entry.Value;
                        }
                        catch
                        {
                            route.ContractionHierarchyServerHostName = string.Empty;
                        }
                        break;
                    case "ContractionHierarchyServerPort":
                        try
                        {
                            route.ContractionHierarchyServerPort = (int)entry.Value;
                        }
                        catch
                        {
                            route.ContractionHierarchyServerPort = 0;
                        }
                        break;
                    case "UseContractionHierarchies":
                        try
                        {
                            route.UseContractionHierarchies = (bool)entry.Value;
                        }
                        catch
                        {
                            route.UseContractionHierarchies = false;
                        }
                        break;
                    case "ContractionHierarchiesTimeout":
                        try
                        {
                            // Only a boxed Int32 unboxes here. Any other numeric type or a missing
                            // value falls to the catch and sets TimeSpan.MaxValue.
                            route.ContractionHierarchiesTimeout = TimeSpan.FromMilliseconds((int)entry.Value);
                        }
                        catch
                        {
                            route.ContractionHierarchiesTimeout = TimeSpan.MaxValue;
                        }
                        break;
                    case "ContractionHierarchyAllowDetour":
                        try
                        {
                            route.ContractionHierarchyAllowDetour = (bool)entry.Value;
                        }
                        catch
                        {
                            route.ContractionHierarchyAllowDetour = false;
                        }
                        break;
                    case "ContractionHierarchyAllowFallback":
                        try
                        {
                            route.ContractionHierarchyAllowFallback = (bool)entry.Value;
                        }
                        catch
                        {
                            // The fallback here is true, unlike the other boolean flags, which
                            // fall back to false.
                            route.ContractionHierarchyAllowFallback = true;
                        }
                        break;
                    case "ContractionHierarchiesClientProperties":
                        try
                        {
                            route.ContractionHierarchiesClientProperties = (Dictionary<string, object>)entry.Value;
                        }
                        catch
                        {
                            // A value that is not exactly Dictionary<string, object> is replaced
                            // by an empty dictionary, not null.
                            route.ContractionHierarchiesClientProperties = new Dictionary<string, object>();
                        }
                        break;
                    case "End":
                        endFound = true;
                        try
                        {
                            route.End = (RouteStop)entry.Value;
                        }
                        catch
                        {
                            route.End = null;
                        }
                        break;
                    case "Start":
                        startFound = true;
                        try
                        {
                            route.Start = (RouteStop)entry.Value;
                        }
                        catch
                        {
                            route.Start = null;
                        }
                        break;
                    case "Strategy":
                        strategyFound = true;
                        try
                        {
                            // A null strategy is replaced with the fastest strategy, so
                            // route.Strategy is never null when the keys are applied below.
                            route.Strategy = (RoutingStrategy)entry.Value ?? new RoutingStrategyFastest();
                        }
                        catch
                        {
                            route.Strategy = new RoutingStrategyFastest();
                        }
                        break;
                }
            }

            // The custom access keys are applied after the loop because the Strategy entry may
            // come after CustomRoutingAccessKeys in the input. Applying them earlier could let the
            // strategy overwrite them. An empty key list leaves the strategy's own keys in place.
            if (strategyCustomAccessKeys.Length != 0)
            {
                route.Strategy.CustomRoutingAccessKeys = new Set<string>(strategyCustomAccessKeys);
            }

            // A found flag is set before the cast is attempted, so a present but unreadable Start
            // or End still passes this check with a null value. Only a wholly absent member is
            // rejected.
            if (!strategyFound || !stopsFound || !startFound || !endFound)
            {
                throw new Zennetia.GeoBase.Exceptions.JSONFormatException("Route needs to be serialized with at least Strategy, Start, End and Stops.");
            }

            return route;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    /// <summary>
    /// Implementation of <see cref="IJSONSerializationSurrogate"/> for <see cref="RouteHighlightData"/>.
    /// </summary>
    public class RouteHighlightDataSurrogate : IJSONSerializationSurrogate
    {
        /// <summary>
        /// Serializes an object into the specified <see cref="SerializationInfo"/> object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="info">Serialization info object into which the values of the object will be stored.</param>
        public void Serialize(Object obj, SerializationInfo info)
        {
            var data = (RouteHighlightData)obj;

            info.AddValue("DataUrl", data.DataUrl);
            info.AddValue("Stops", data.Stops);
            info.AddValue("Strategy", data.Strategy);
            info.AddValue("CurrentTime", data.CurrentTime);
            // This reads Strategy.CustomRoutingAccessKeys, so Strategy must be non-null when
            // serializing.
            info.AddValue("CustomRoutingAccessKeys", data.Strategy.CustomRoutingAccessKeys.ToArray());
        }

        /// <summary>
        /// Deserializes the specified stream into a new instance of the specified <paramref name="expectedType"/>.
        /// </summary>
        /// <param name="info">Serialization info object.</param>
        /// <param name="expectedType">Expected type into which the deserialized <see cref="RouteHighlightData"/> object is set.</param>
        /// <returns>Deserialized object consisting of a new instance of type <paramref name="expectedType"/>.</returns>
        public Object Deserialize(SerializationInfo info, Type expectedType)
        {
            var data = new RouteHighlightData();
            var strategyCustomAccessKeys = new string[] { };

            var enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "DataUrl":
                        try
                        {
                            data.DataUrl = (string)entry.Value;
                        }
                        catch
                        {
                            data.DataUrl = string.Empty;
                        }
                        break;
                    case "Stops":
                        try
                        {
                            var obj = (object[])entry.Value;
                            var stops = new List<RouteStop>();
                            foreach (var stop in obj)
                            {
                                stops.Add((RouteStop)stop);
                            }
                            data.Stops = stops.ToArray();
                        }
                        catch
                        {
                            data.Stops = new RouteStop[0];
                        }
                        break;
                    case "Strategy":
                        try
                        {
                            // A null or unreadable strategy becomes the fastest strategy, so
                            // Strategy is non-null before the custom keys are applied after the
                            // loop.
                            data.Strategy = (RoutingStrategy)entry.Value ?? new RoutingStrategyFastest();
                        }
                        catch
                        {
                            data.Strategy = new RoutingStrategyFastest();
                        }
                        break;
                    case "CurrentTime":
                        try
                        {
                            var currentTime = (string)entry.Value;
                            if (currentTime == "now")
                            {
                                data.CurrentTime = DateTime.Now;
                            }
                            else
                            {
                                data.CurrentTime = DateTime.ParseExact(currentTime, new[] { "u", "s" }, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
                            }
                        }
                        catch
                        {
                            if (entry.Value is DateTime)
                            {
                                data.CurrentTime = (DateTime)entry.Value;
                            }
                            else 
                            {
                                data.CurrentTime = DateTime.Now;
                            }
                        }
                        break;
                    case "CustomRoutingAccessKeys":
                        try
                        {
                            var obj = (object[])entry.Value;
                            var keys = new List<string>();
                            foreach (var key in obj)
                            {
                                keys.Add((string)key);
                            }
                            strategyCustomAccessKeys = keys.ToArray();
                        }
                        catch
                        {
                            strategyCustomAccessKeys = new string[] { };
                        }
                        break;
                }
            }
            // The keys are applied after all entries are read, for the same ordering reason as in
            // RouteSurrogate. Unlike Route, no member here is required.
            if (strategyCustomAccessKeys.Length != 0)
            {
                data.Strategy.CustomRoutingAccessKeys = new Set<string>(strategyCustomAccessKeys);
            }
            return data;
        }

        /// <summary>
        /// Gets the defined revision in which serialized objects of the implemented Type were introduced.
        /// </summary>
        public Version MinVersion
        {
            get { return InternalJSONFormatter.UNDEFINED_CLIENT_VERSION; }
        }
    }

    [JSONSerializable]
    public class ServerExceptionInfo : ISerializable
    {
        [Serialize]
        internal string Message;
        [Serialize]
        internal string Source;
        [Serialize]
        internal string RemoteStackTrace;
        [Serialize]
        internal string OriginalExceptionType;
        [Serialize]
        internal ISerializable InnerException;
        internal Exception m_OriginalException;

        /// <summary>
        /// This rebuilds a local exception from the received fields. A matching type name yields a
        /// GeoStreamRPCException, and anything else becomes a ServerException carrying the remote
        /// source and stack trace. Nested ServerExceptionInfo values are converted recursively, so
        /// a chain of inner exceptions is rebuilt to its full depth.
        /// </summary>
        public Exception GetRPCException()
        {
            if (OriginalExceptionType == "GeoStreamRPCException")
            {
                // Only an inner value that is already an Exception or a ServerExceptionInfo can be
                // converted. Any other ISerializable makes the cast throw.
                return new GeoStreamRPCException(Message, InnerException == null ? null : (InnerException is ServerExceptionInfo ? (InnerException as ServerExceptionInfo).GetRPCException() : (Exception)InnerException));
            }
            // A nested ServerExceptionInfo is converted recursively before it is wrapped.
            if (InnerException is ServerExceptionInfo)
            {
                return new Zennetia.GeoBase.Exceptions.ServerException(Message, InnerException == null ? null : (InnerException as ServerExceptionInfo).GetRPCException(), Source, RemoteStackTrace, OriginalExceptionType);
            }
            return new Zennetia.GeoBase.Exceptions.ServerException(Message, (Exception)InnerException, Source, RemoteStackTrace, OriginalExceptionType);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
    }

    [Unobfuscated]
    class StreetParseResult
    {
        public string AddressPartFollowingStreet { get; set; }
        public StreetAddressMatch[] StreetAddressMatches { get; set; }
    }
}
