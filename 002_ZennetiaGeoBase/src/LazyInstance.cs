using System;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A value made on first read of Object, once, by the factory given; thread-safe. Made with a
	/// value, it holds that value; made with nothing, Object is the default value.
	/// </summary>
	internal class LazyInstance<T>
	{
		readonly Lazy<T> _lazy;

		public LazyInstance()
			: this(default(T))
		{
		}

		public LazyInstance(T value)
		{
			_lazy = new Lazy<T>(() => value);
		}

		public LazyInstance(Func<T> factory)
		{
			_lazy = new Lazy<T>(factory);
		}

		public T Object
		{
			get { return _lazy.Value; }
		}
	}
}
