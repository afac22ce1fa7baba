namespace Zennetia.Navigation.Persistence
{
    /// <summary>
    /// Provides an interface to convert between a specific application object and a direct database object.
    /// </summary>
    /// <typeparam name="TAppObject">The type of the application object.</typeparam>
    /// <typeparam name="TId">The type of the identifier.</typeparam>
    /// <remarks>Necessary as some application objects do not have factory methods providing a means to set the appropriate values.</remarks>
    public interface ISQLitePersistable<TAppObject, TId> : IIdentifiable<TId>
        where TAppObject : IIdentifiable<TId>
    {
        /// <summary>
        /// Converts the specified source application object to this direct database object.
        /// </summary>
        /// <param name="appObject">The application object to copy from.</param>
        void FromAppObject(TAppObject appObject);

        /// <summary>
        /// Converts this direct database object to an application object.
        /// </summary>
        /// <returns>The application object.</returns>
        TAppObject ToAppObject();
    }
}
