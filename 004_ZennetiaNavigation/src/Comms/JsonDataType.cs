using Newtonsoft.Json;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// Data that a server sends as JSON and that reads itself from it.
    /// </summary>
    public abstract class JsonDataType
    {
        protected JsonDataType()
        {
        }

        /// <summary>Filled from the JSON given.</summary>
        protected JsonDataType(string json)
        {
            InitFromJson(json);
        }

        /// <summary>Sets the members named in the JSON object; the others keep their values.</summary>
        protected void InitFromJson(string json)
        {
            JsonConvert.PopulateObject(json, this);
        }

        public virtual string ToJson() => JsonConvert.SerializeObject(this);
    }
}
