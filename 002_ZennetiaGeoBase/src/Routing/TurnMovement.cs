/*
 * A turn instruction built from a TurnMovementEvent and its intersection description. The
 * constructor copies the intersection type, street names and end-of-street and U-turn flags, picks
 * Left, Right or None, and decides the declared turn number. XmlDirectionId then uses these fields
 * to pick a message id. U-turns come first, then the end of a T street, then a move from on-street
 * onto an off-street access path, and any other case gets the plain turn message.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable,Preserve(AllMembers=true)] public class TurnMovement : Movement
	{
		[Serialize] public string CurrentStreet { get; private set; }
		[Serialize] public TurnDirection Direction { get; private set; }
		[Serialize] public int TurnNum { get; private set; }
		[Serialize] public string PrevRight { get; private set; }
		[Serialize] public string PrevLeft { get; private set; }
		[Serialize] public string PrevStreet { get; private set; }
		/// <summary>
		/// This field is stored under a differently spelled name, and the SerializeAs value must
		/// stay as it is for saved data to match.
		/// </summary>
		[Serialize(SerializeAs = "m_InterseciontType")] IntersectionType m_IntersectionType;
		[Serialize] bool m_EndOfStreet;
		[Serialize] string m_EnterStreetName;
		[Serialize] IntersectionType m_lastType;
		[Serialize] bool isUTurn;

		/// <summary>
		/// This member is versioned and optional, so serialized data without it is accepted.
		/// </summary>
		[Serialize(StartAtVersion = "4.8.0.0"), OptionalMember]
		bool _movementTransitionsFromOnStreetToOffStreet;


		/// <summary>
		/// A TurnNum of 6, one past this limit, means no count is declared.
		/// </summary>
		const int MaxNumDeclaredTurns = 5;

		IntersectionType LastType
		{
			get { return m_lastType; }
			set { m_lastType = value; }
		}

		public IntersectionType IntersectionType
		{
			get { return m_IntersectionType; }
		}

		public string EnterStreetName
		{
			get { return m_EnterStreetName; }
		}

		public bool IsUTurn
		{
			get { return isUTurn; }
		}

		internal TurnMovement(TurnMovementEvent ev, IntersectionDescription idesc)
			: base(ev)
		{
			m_lastType			= idesc.last.Type;
			m_IntersectionType	= idesc.Type;
			m_EnterStreetName	= idesc.EnterStreetName;
			m_EndOfStreet		= idesc.EndOfStreet;
			isUTurn				= ev.IsUTurn;
			CurrentStreet		= idesc.EnterStreetName;

			// Left is tested first, so an event with both flags set becomes Left.
			if (ev.TurnLeft)
				Direction = TurnDirection.Left;
			else if (ev.TurnRight)
				Direction = TurnDirection.Right;
			else
				Direction = TurnDirection.None;

			var isAPIntersection = OverlayIntersection.IsPartOfAccessPath(idesc);
			var isOffStreet = idesc.inbound.OffStreet || idesc.outbound.OffStreet;
			var confidentAboutLanes = (ev.TurnLeft && ev.ConfidentAboutNumLefts) || (ev.TurnRight && ev.ConfidentAboutNumRights);

			// Only lane counts the event is confident about are used, and not at an intersection
			// that is both on an access path and off-street.
			if (confidentAboutLanes && !(isAPIntersection && isOffStreet))
			{
				TurnNum = ev.GetTurnNum();
				// GetTurnNum gives NumLefts + 1 or NumRights + 1. A first turn closer than 170
				// yards drops to 0: 150 yards gives 0, while 200 yards keeps 1.
				if (TurnNum == 1 && MathUtil.DistToUnits(ev.distance, DistanceUnit.YARDS) < 170d)
					TurnNum = 0;

				PrevRight = ev.PrevRight;
				PrevLeft = ev.PrevLeft;
				// The right-hand street name is preferred when both are present.
				PrevStreet = ev.PrevRight != null ? ev.PrevRight : ev.PrevLeft;
			}
			else
				TurnNum = MaxNumDeclaredTurns + 1;

			_movementTransitionsFromOnStreetToOffStreet = idesc.outbound.JustOffStreetAP;
		}

		public override string XmlDirectionId
		{
			get
			{
				if (isUTurn)
					return "gb_make_uturn";
				if (m_EndOfStreet && m_IntersectionType == IntersectionType.int_T)
				{
					// A street name that is not blank selects the message that names the street.
					if (!string.IsNullOrEmpty(m_EnterStreetName.Trim()))
						return "gb_turn_at_end_of_x";
					else
						return "gb_turn_at_end_of_street";
				}

				if (_movementTransitionsFromOnStreetToOffStreet)
				{
					if (Direction == TurnDirection.None)
						return "gb_continue_AP";
					else
						return "gb_turn_instruction_OffStreetAP";
				}
				else
					return "gb_turn_instruction";
			}
		}
		/// <summary>
		/// A parameterless constructor that leaves every field at its default.
		/// </summary>
		TurnMovement() { }
	}
}
