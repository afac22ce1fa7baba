using System;

namespace Zennetia.GeoBase.Transactional
{
	/// <summary>
	/// Makes a using block run inside a transaction of the repository: when none is open it
	/// begins one and ends it with the block. Within an open transaction it does nothing.
	/// </summary>
	internal sealed class EnsureTransaction : IDisposable
	{
		readonly TransactionalRepository _repository;
		readonly bool _began;

		public EnsureTransaction(TransactionalRepository repository)
		{
			_repository = repository;
			if (!repository.InTransaction)
			{
				repository.BeginTransaction();
				_began = true;
			}
		}

		public void Dispose()
		{
			if (_began && _repository.InTransaction)
				_repository.EndTransaction();
		}
	}
}
