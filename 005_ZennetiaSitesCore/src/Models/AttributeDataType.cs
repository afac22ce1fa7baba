/*
 * Lists the kinds of value an attribute can hold, from numbers to times.
 */
namespace Zennetia.Sites.Core.Models
{
    public enum AttributeDataType
    {
        Number,
        Singleline,
        Multiline,
        Boolean,
        DateTime,
        Date,
        Time
    }
}
