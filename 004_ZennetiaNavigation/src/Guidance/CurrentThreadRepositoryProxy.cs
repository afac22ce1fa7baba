/*
 * Exposes the calling thread's current repository through IRepository and IExecuteWithContext.
 * Both Execute overloads run the delegate inside a WithRepository scope built from
 * Repository.CurrentThreadRepository, disposed when the delegate returns or throws. Unwrap returns
 * that same repository.
 */
using System;
using LanguageExt;
using Zennetia.GeoBase.Repositories;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Guidance
{
    public class CurrentThreadRepositoryProxy : IRepository, IExecuteWithContext
    {
        /// <inheritdoc />
        public Option<Unit> Execute(Action action)
        {
            using (new WithRepository(Repository.CurrentThreadRepository))
            {
                action();
                return Unit.Default;
            }
        }

        /// <inheritdoc />
        public Option<T> Execute<T>(Func<Option<T>> function)
        {
            using (new WithRepository(Repository.CurrentThreadRepository))
            {
                return function();
            }
        }

        /// <inheritdoc />
        public Repository Unwrap()
        {
            return Repository.CurrentThreadRepository;
        }
    }
}
