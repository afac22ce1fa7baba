/*
 * Result pairing a distance with a travel time.
 */
using System;

namespace Zennetia.Routing
{
	public interface ITimeAndDistance
	{
		Distance Distance { get; }
		TimeSpan Time { get; }
	}
}
