namespace Zennetia.Sites.Core.Models
{
    /// <summary>
    /// A representation of possible types of entry
    /// </summary>
    public enum Genesis
    {
        /// <summary>
        /// Unknown is first, so an unset value defaults to it.
        /// </summary>
        Unknown,
        Marker,
        Location,
        Address,
        TDE,
        Curated
    }
}
