using System;

namespace Zennetia.GeoBase
{
	/// <summary>The event data of MouseEventHandler (Misc.cs); the map passes no more than the event itself.</summary>
	public class MouseEventArgs : EventArgs
	{
	}

	/// <summary>The event data of KeyEventHandler (Misc.cs).</summary>
	public class KeyEventArgs : EventArgs
	{
	}
}
