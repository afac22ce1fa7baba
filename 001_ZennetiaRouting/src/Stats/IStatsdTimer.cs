/*
 * Times an action, or a function whose result it returns.
 */
using System;

namespace Zennetia.Routing.Stats
{
	public interface IStatsdTimer
	{
		void Time(Action action);
		T Time<T>(Func<T> func);
	}
}
