/*
 * Wraps a native table query given as a pointer. The getters read its feature mask and table name.
 * SetResults writes result features back into memory taken from the query's own allocator, and the
 * mask tests tell which feature kinds were asked for.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Repositories
{
    using NativeFeature = GBMarshalHelper.NativeFeature;

    public class TableQuery
    {
        private string m_tableName;
        /// <summary>
        /// This object does not own the pointer, so the native query must stay valid for as long as
        /// this object is used.
        /// </summary>
        private unsafe NativeTableQuery* m_native;

        internal unsafe TableQuery(NativeTableQuery* native)
        {
            m_native = native;
        }

        public unsafe FeatureType FeatureTypeMask
        {
            get { return m_native->m_featureMask; }
        }

        public bool WantPolygons
        {
            get { return (FeatureTypeMask & FeatureType.Polygon) != 0; }
        }

        public bool WantLines
        {
            get { return (FeatureTypeMask & FeatureType.Line) != 0; }
        }

        public bool WantPoints
        {
            get { return (FeatureTypeMask & FeatureType.Point) != 0; }
        }

        public unsafe string TableName
        {
            get
            {
                // The native name is converted on first access and cached for later calls.
                if (m_tableName == null)
                {
                    m_tableName = StringUtil.GBStringToString(m_native->m_tableName);
                }
                return m_tableName;
            }
        }

        // Takes an enumerable of GISObject and copies them to native memory allocated from the native TableQuery.
        internal unsafe void SetResults(IEnumerable<GISObject> gisFeatures)
        {
            // A list is used as it is; any other sequence is copied once, so its count and items
            // stay fixed while they are written.
            var locked = gisFeatures as IList<GISObject> ?? new List<GISObject>(gisFeatures);
            m_native->m_features = (NativeFeature**)
                GBMarshalHelper.Alloc(m_native->m_alloc, sizeof(IntPtr)*locked.Count);
            m_native->m_numFeatures = locked.Count;

            for (int i = 0; i < m_native->m_numFeatures; i++)
            {
                // Each feature is converted with the same allocator as the pointer array, so all
                // the result memory comes from the native query.
                m_native->m_features[i] = locked[i].ToNative(m_native->m_alloc);
            }
        }
    }
}
