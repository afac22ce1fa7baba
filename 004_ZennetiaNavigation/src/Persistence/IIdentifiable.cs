namespace Zennetia.Navigation.Persistence
{
    /// <summary>
    /// Provides an interface to set and retrieve the persistence ID of objects.
    /// </summary>
    /// <typeparam name="TId">The type of the id.</typeparam>
    public interface IIdentifiable<TId>
    {
        /// <summary>
        /// Gets or sets the object's identifier.
        /// </summary>
        /// <value>The identifier.</value>
        TId PersistenceId { get; set; }
    }
}
