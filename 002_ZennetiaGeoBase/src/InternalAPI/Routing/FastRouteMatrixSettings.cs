/*
 * Holds routing options saved with a matrix file and turns them into a small JSON object by
 * reflection, so the file readers can store and restore them.
 */
using System.Reflection;
using System.Text;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    [JSONSerializable]
    public partial class FastRouteMatrixSettings
    {
        [Serialize]
        public bool HasAvoidResidentialStreets { get; set; }

        /// <summary>
        /// Each public property with both a getter and a setter becomes a "Name":value pair, using
        /// the value's ToString in lower case. With the one property shown this gives
        /// {"HasAvoidResidentialStreets":true} or {"HasAvoidResidentialStreets":false}.
        /// </summary>
        public string Serialize()
        {
            var report = new StringBuilder("{");
            int count = 0;

            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite)
                {
                    if (count > 0)
                    {
                        report.Append(",");
                    }
                    report.AppendFormat("\"{0}\":{1}", property.Name, property.GetValue(this, null).ToString().ToLower());

                    count++;
                }
            }
            report.Append("}");

            return report.ToString();
        }
    }
}
