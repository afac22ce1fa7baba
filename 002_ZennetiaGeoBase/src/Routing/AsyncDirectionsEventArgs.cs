using System;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Passed to callbacks as directions arrive in parts; IsCompleted marks the last part and Abort
	/// stops further requests and callbacks.
	/// </summary>
	public class AsyncDirectionsEventArgs : EventArgs
	{
		/// <summary>
		/// The directions. Includes all sections that have already been returned from the server, in order.
		/// </summary>
		public Directions Directions { get; internal set; }

		/// <summary>
		/// Indicates whether this is the last set of route sections for this directions request.
		/// </summary>
		public bool IsCompleted { get; internal set; }

		/// <summary>
		/// Call this method to abort the request. No more requests will be sent an no more callbacks will be invoked.
		/// </summary>
		public void Abort() { IsAborted = true; }

		/// <summary>
		/// Indicates whether we have been aborted.
		/// </summary>
		public bool IsAborted { get; set; }

		/// <summary>
		/// This is the index into RoadSectionsUncommitted of this request.
		/// </summary>
		public int UncommittedIndex { get; internal set; }
	}
}
