/*
 * Turns a departure event into a serializable direction. It works out the street the trip starts
 * on, whether to mention a heading or target street, and whether the start stays off-street, which
 * picks the instruction id.
 */
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class DepartureMovement : Movement
	{
		[Serialize]
		public string           Number { get; private set; }

		[Serialize]
		public string     OriginStreet { get; private set; }

		[Serialize]
		public string     TargetStreet { get; private set; }

		[Serialize]
		public bool?       ExtraDetail { get; private set; }
		
		[Serialize(StartAtVersion = "4.8.0.0"), OptionalMember]
		private bool _movementWillRemainOffStreet;

		internal DepartureMovement( DepartureMovementEvent movement )
			: base( movement )
		{
			TargetStreet = movement.TargetStreet;

			string originStreetName;

			// Walks back through prev to the nearest ArriveOrDepartEvent, whose route stop may
			// carry a description to use as the origin name.
			DrivingEvent    last = movement.prev;
			while( !( last is ArriveOrDepartEvent) )
				last = last.prev;

			ArriveOrDepartEvent originStreet = last as ArriveOrDepartEvent;
			var origStreet = originStreet.RouteStop;
			if (origStreet != null && !string.IsNullOrEmpty(origStreet.Description))
			{
				originStreetName = origStreet.Description;
				OriginStreet = origStreet.Description;
				Number = null;
			}
			else
			{
				Address start_addr = movement.InterDesc.Intersection.DirectionsGenerationAddress;

				if (start_addr == null)
					start_addr = GeoCoder.ReverseGeoCode(movement.InterDesc.last.loc);

				if (start_addr == null)
				{
					originStreetName = "";
					OriginStreet = "";
					Number = null;
				}
				else
				{
					// With Number 12 and Names[0] "Main St" this gives "12 Main St". A Number of
					// -1 leaves just the name.
					originStreetName = (start_addr.Number > -1 ? start_addr.Number + " " : "") + start_addr.Names[0];
					OriginStreet = start_addr.Names[0];
					Number = start_addr.StreetNumberFull;
				}
			}

			// Extra detail is shown when a heading exists (the event sets heading to -1 when there
			// is none) or when the target street is not found in the origin name. The unanchored
			// regex also allows a house number before the target.
			if (movement.heading > -1 || (!string.IsNullOrEmpty(TargetStreet) && !Regex.IsMatch(originStreetName, "([0-9]+ )?" + Regex.Escape(TargetStreet))))
			{
				ExtraDetail = true;

				// A target already contained in the origin name is dropped, so going from "12 Main
				// St" onto "Main St" with a heading keeps only the heading.
				if (string.IsNullOrEmpty(TargetStreet) || Regex.IsMatch(originStreetName, "[0-9]* ?" + Regex.Escape(TargetStreet)))
					TargetStreet = null;
			}
			else
			{
				ExtraDetail = null;
				TargetStreet = null;
			} 
			
			_movementWillRemainOffStreet = movement.LastLink != null && movement.LastLink.JustOffStreetAP;
		}

		private DepartureMovement()
		{
		}

		public override string XmlDirectionId
		{
			get
			{
				if (_movementWillRemainOffStreet)
					return "gb_departure_instruction_OffStreetAP";

				return "gb_departure_instruction";
			}
		}
	}
}
