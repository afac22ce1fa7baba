/*
 * Contract for objects that write themselves to a JSONObject and refill themselves from one.
 */
namespace Zennetia.GeoBase.Serialization
{
    public interface IJSONSerializable
    {
        string JSONName {
            get;
        }

        JSONObject ToJSON();
        void FromJSON(JSONObject source);
    }
}
