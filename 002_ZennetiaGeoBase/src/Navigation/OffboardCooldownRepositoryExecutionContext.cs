using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// IExecutionContext implementation for which repositories to use when a function is called.
	/// This version has a cooldown operation for when a GeoStreamRepository may be used: an operation
	/// on a GeoStreamRepository fails while less than MinOffboardInterval has passed since the last
	/// one, so that the underlying RepositoryExecutionContext moves on to the next repository.
	/// </summary>
	public class OffboardCooldownRepositoryExecutionContext : IExecutionContext
    {
		private readonly RepositoryExecutionContext _repositoryExecutionContext;
		public TimeSpan MinOffboardInterval;
		private DateTime _lastOffboardOperationTime;

		public OffboardCooldownRepositoryExecutionContext(RepositoryExecutionContext repositoryExecutionContext, TimeSpan minOffboardInterval)
		{
			_repositoryExecutionContext = repositoryExecutionContext;
			MinOffboardInterval = minOffboardInterval;
		}

		public TResult Execute<TResult>(Func<TResult> operation)
		{
			// The check runs inside each repository attempt, so a throw here makes
			// RepositoryExecutionContext move on to the next repository.
			Func<TResult> offboardCheckOperation = () =>
			{
				// Example: with a 5 s interval, a streaming call 3 s after the previous one throws
				// and is skipped. _lastOffboardOperationTime starts at DateTime.MinValue, so the
				// first call always passes.
				if (Repository.CurrentThreadRepository is GeoStreamRepository &&
					DateTime.UtcNow - _lastOffboardOperationTime <= MinOffboardInterval)
				{
					throw new InvalidOperationException("OffboardCooldownRepositoryExecutionContext: Operation still on cooldown.");
				}
				else
				{
					if (Repository.CurrentThreadRepository is GeoStreamRepository)
					{
						// The time is stamped before the operation runs, so a failed streaming
						// call still starts the cooldown. The field is not synchronized.
						_lastOffboardOperationTime = DateTime.UtcNow;
					}

					return operation();
				}
			};

			return _repositoryExecutionContext.Execute(offboardCheckOperation);
		}

		public void Execute(Action operation)
		{
			Func<bool> voidOperation = () => { operation(); return true; };
			Execute(voidOperation);
		}
    }

	/// <summary>
	/// IExecutionContext implementation for which repositories to use when a function is called.
	/// This "default" version sets each repository in turn on the current thread, using
	/// WithRepository. If the operation throws an exception, this will attempt the given
	/// operation on the next repository in the list.
	/// </summary>
	public class RepositoryExecutionContext : IExecutionContext
	{
		private readonly List<Repository> _repositories;

		public RepositoryExecutionContext(List<Repository> repositories)
		{
			// Copies the list so later changes to the caller's list do not affect the repositories
			// tried.
			_repositories = new List<Repository>(repositories);
		}

		public TResult Execute<TResult>(Func<TResult> operation)
		{
			var result = default(TResult);
			var exceptions = new List<Exception>();
			foreach (var repository in _repositories)
			{
				// WithRepository is disposed before the next repository is tried, so each attempt
				// sees only its own repository.
				using (new WithRepository(repository))
				{
					try
					{
						result = operation();
						return result;
					}
					catch (Exception e)
					{
						exceptions.Add(e);
						continue;
					}
				}
			}

			// With no repositories the operation is never run and default(TResult) is returned,
			// not an exception.
			if (_repositories.Count > 0)
			{
				throw new AggregateException("RepositoryExecutionContext.Execute: Operation failed for all Repositories.", exceptions);
			}

			return result;
		}

		public void Execute(Action operation)
		{
			Func<bool> voidOperation = () => { operation(); return true; };
			Execute(voidOperation);
		}
	}
}
