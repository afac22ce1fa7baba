using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A movement event caused by a split in the road.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers=true)]
	public class SplitMovementEvent : MovementEvent
	{
		#region Private Members
		private IntersectionDescription idesc;
		#endregion

		/// <summary>
		/// Sets the IntersectionDescription associated with this movement
		/// </summary>
		/// <value>The interDesc.</value>
		public IntersectionDescription interDesc {
			set {
				idesc = value;
				// The street name is read once, when the description is set; a null value throws
				// here.
				TargetStreet = idesc.GetTargetStreetName();
				FirstLink = value.inbound;
				LastLink = value.outbound;
			}
		}
		
		/// <summary>
		/// Returns the Directions event type.
		/// </summary>
		/// <returns>The type of movement event</returns>
		public override MovementType GetMovementType()
		{
			MovementType etype = MovementType.Split;
			if (idesc.Type == IntersectionType.int_SkipBypass) {
				etype |= MovementType.SkipBypass;
			}
				
			// -180 < deltaHeading <= 180
			double deltaHeading = (idesc.ExitHeading - idesc.EntryHeading);
			// Wraps the difference once: entry 350 and exit 10 give -340, which becomes 20, a bear
			// right. One wrap only covers differences between -540 and 540.
			if (deltaHeading < -180) deltaHeading += 360;
			if (deltaHeading > 180) deltaHeading -= 360;
					
			// Explicit turn flags take precedence over branch sides and heading; TurnLeft wins if
			// both are set.
			if (idesc.TurnLeft) {
				etype |= MovementType.Left;
				
			} else if (idesc.TurnRight) {
				etype |= MovementType.Right;
			
			// Without explicit turn indicators, a branch on only one side means
			// the route bears to the other side; otherwise use the change in heading.
			} else if (idesc.HasLeft && !idesc.HasRight) {
				etype |= MovementType.Right;
			
			} else if (idesc.HasRight && !idesc.HasLeft) {
				etype |= MovementType.Left;

			} else if (deltaHeading < 0) {
				etype |= MovementType.Left;
				
			} else if (deltaHeading > 0) {
				etype |= MovementType.Right;
				
			}

			// With no heading change and no one-sided branch, no side bit is set.
			return etype;
		}

		/// <summary>
		/// Initializes a new instance of the SplitMovementEvent class.
		/// </summary>
		/// <param name="intr">An IntersectionDescription</param>
		/// <param name="directions">A Directions</param>
		public SplitMovementEvent(IntersectionDescription intr, Directions directions) : base(intr, directions) { idesc = intr; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SplitMovementEvent"/> class.
		/// </summary>
		protected SplitMovementEvent() {}
		
		/// <summary>
		/// Initializes a new Split movement.
		/// </summary>
		/// <returns>The movement.</returns>
		public override Movement CreateMovement() {
			// Each call builds a new movement and replaces the stored one.
			m_Direction		= new SplitMovement(this, idesc);
			return (Movement)m_Direction;
		}		
	}
}
