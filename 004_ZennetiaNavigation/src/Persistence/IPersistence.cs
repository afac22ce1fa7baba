using System.Collections.Generic;

namespace Zennetia.Navigation.Persistence
{
    /// <summary>
    /// Provides an interface for objects that define various methods for storing objects.
    /// </summary>
    /// <typeparam name="TAppObject">The type of the object.</typeparam>
    /// <typeparam name="TId">The type of the identifier.</typeparam>
    public interface IPersistence<TAppObject, TId>
    {
        /// <summary>
        /// Saves the specified object in the persistence store.
        /// </summary>
        /// <param name="data">The object to save.</param>
        void Save(TAppObject data);

        /// <summary>
        /// Deletes the object from the store that uses the given identifier.
        /// </summary>
        /// <param name="id">The identifer of the object to delete.</param>
        /// <returns>Returns the number of deleted objects.</returns>
        int Delete(TId id);

        /// <summary>
        /// Deletes the objects from the store with the given identifiers.
        /// </summary>
        /// <param name="idList">The identifiers to delete.</param>
        int Delete(IEnumerable<TId> idList);

        /// <summary>
        /// Deletes all of the stored items.
        /// </summary>
        void Clear();

        /// <summary>
        /// Loads all of the stored object from the persistence store.
        /// </summary>
        IEnumerable<TAppObject> LoadAll();

        /// <summary>
        /// Loads the object from the store that uses the given identifier.
        /// </summary>
        /// <param name="id">The identifier of the object to load.</param>
        /// <returns>The found object, or null.</returns>
        IEnumerable<TAppObject> Load(TId id);
    }


    /// <summary>
    /// Provides an interface for objects that require the ability to filter when loading objects.
    /// </summary>
    /// <typeparam name="TAppObject">The type of the object.</typeparam>
    /// <typeparam name="TId">The type of the identifier.</typeparam>
    public interface IQueryablePersistence<TAppObject, TId> : IPersistence<TAppObject, TId>
        where TAppObject : IIdentifiable<TId>
    {
        /// <summary>
        /// Only objects implementing IIdentifiable&lt;TId&gt; can be loaded this way. Query values
        /// are passed in parameters, separate from the query text, so the text stays the same
        /// across calls.
        /// </summary>
        IEnumerable<TAppObject> ExecuteQuery(string query, params object[] parameters);
    }
}
