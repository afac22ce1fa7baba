namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Instead of writing out our value string, will serialize and deserialize as an int.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Enum)]
    public class JSONSerializeAsInt : System.Attribute
    {
    }
}
