using System.Diagnostics.CodeAnalysis;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Represents a ramp movement.
	/// </summary>
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public abstract class RampMovementEvent : MovementEvent
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		protected RampMovementEvent()
			: base()
		{
		}
		/// <summary>
		/// Creates a RampMovementEvent object.
		/// </summary>
		/// <param name="intr">An IntersectionDescription object that describes the ramp movement's intersection-type and turn angle.</param>
		/// <param name="directions">The Directions object in which this object will function.</param>
		public RampMovementEvent(IntersectionDescription intr, Directions directions)
			: base ( intr, directions )
		{
		}

		/// <summary>
		/// Returns the direction (left or right) of this movement.
		/// </summary>
		public MovementType TurnDirection
		{
			get
			{
				// Stays None when the flags and the angle both leave the side ambiguous, for
				// example when the angle equals both extremes.
				MovementType dir = MovementType.None;

				// An explicit left or right flag decides only when exactly one of them is set. If
				// both or neither are set, the turn angle is compared with the extreme left and
				// right angles instead.
				if ( inter.TurnLeft && !inter.TurnRight )
					dir = MovementType.Left;
				else if ( inter.TurnRight && !inter.TurnLeft )
					dir = MovementType.Right;
				else if ( inter.TurnAngle == inter.MaxLeftTurnAngle && inter.TurnAngle != inter.MaxRightTurnAngle ) 
					dir = MovementType.Left;
				else if ( inter.TurnAngle == inter.MaxRightTurnAngle && inter.TurnAngle != inter.MaxLeftTurnAngle )
					dir = MovementType.Right;
				return dir;
			}

		}
	}

	/// <summary>
	/// Represents an exit from a divided or undivided road by way of an exit ramp, either on the left or right side of the current road.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class SFRampMovementEvent : RampMovementEvent
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		protected SFRampMovementEvent()
			: base () 
		{
		}
		/// <summary>
		/// Creates an SFRampMovementEvent object
		/// </summary>
		/// <param name="intr">An IntersectionDescription object that describes the ramp movement's intersection-type and turn angle.</param>
		/// <param name="directions">The Directions object in which this object will function.</param>
		public SFRampMovementEvent(IntersectionDescription intr, Directions directions)
			: base ( intr, directions )
		{
		}

		/// <summary>
		/// Returns the MovementType of this object.
		/// </summary>
		/// <returns>Returns MovementType.JoinFreeway bit-wise OR'd with the turn direction
		/// of this object.</returns>
		public override MovementType GetMovementType()
		{
			return MovementType.JoinFreeway | this.TurnDirection;
		}
		
		/// <summary>
		/// Returns an SFRampMovement object to represent this intersection
		/// </summary>
		public override Movement CreateMovement()
		{
			// Each call builds a new movement and replaces the one stored in m_Direction.
			m_Direction = new SFRampMovement( this );
			return (Movement)m_Direction;
		}
	}
}
