/*
 * Disposable connection that runs query strings and can begin and commit a transaction.
 */
using System;

namespace Zennetia.Navigation.Persistence
{
    public interface IConnection : IDisposable
    {
        void BeginTransaction();

        void Commit();

        void ExecuteQuery(string query);
    }
}
