namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// This field is optional; it may be missing in a serialized copy of the data.
    /// If you want optional and exact serialization similar to XMLSerializable, see WeakType's ExcludeWhenNull
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property,
        AllowMultiple = false, Inherited = true)]
    public class OptionalMemberAttribute : System.Attribute
    {
    }
}
