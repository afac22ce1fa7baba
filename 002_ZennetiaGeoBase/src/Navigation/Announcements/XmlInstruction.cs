/*
 * Turns an instruction into an announcement by choosing a phrase key and passing itself to the
 * delegate given at construction. Compound phrases come from cloning the instruction, clearing the
 * distance or qualifier on the clone and storing it as FirstChild, so the outer phrase can include
 * the simpler inner one.
 */
namespace Zennetia.GeoBase.Navigation.Announcements
{
	using Internal;
	using OpenGL;
	using Routing;

	[Unobfuscated]
	public class XmlInstruction : Instruction
	{
		private GetAnnouncementDelegate _getAnnouncement;

		public XmlInstruction(GetAnnouncementDelegate ga)
		{
			_getAnnouncement = ga;
		}

		public XmlInstruction(XmlInstruction clone)
			: base(clone)
		{
			_getAnnouncement = clone._getAnnouncement;
		}

		public override Instruction Clone()
		{
			return new XmlInstruction(this);
		}

		[Unobfuscated]
		public override LazyString InstructionString
		{
			get
			{
				if (Dir as NameChangeNote != null)
				{
					return _getAnnouncement("gb_name_changes_to", this);
				}

				var result = string.Empty;

				// The distance is checked first: an instruction with a sayable distance and an
				// end-of-street qualifier yields the distance phrase, and its clone still carries
				// the qualifier.
				if (dist.HasValue && AnnouncementGenerator.CanSayDistance(dist.Value, units))
				{
					switch (type)
					{
						// These dist instructions already carry the distance in their own message, so they are not prefixed.
						case InstructionType.ContinueDist:
						case InstructionType.TurnSlightlyLeftDist:
						case InstructionType.TurnSlightlyRightDist:
							break;
						default:
							{
								var clone = Clone();
								FirstChild = clone;
								clone.dist = null;
								return _getAnnouncement("gb_instruction_dist", this);
							}
					}
				}

				if (qualifier != null)
				{
					if (qualifier == DirectionQualifier.EndOfStreet)
					{
						var clone = Clone();
						FirstChild = clone;
						clone.qualifier = null;
						return _getAnnouncement("gb_end_street_instruction", this);
					}
				}

				if (qualifier != null)
				{
					if (qualifier == DirectionQualifier.TrafficLights)
					{
						var clone = Clone();
						FirstChild = clone;
						clone.qualifier = null;
						return _getAnnouncement("gb_traffic_light_instruction", this);
					}
				}

				// With no distance prefix or handled qualifier, the phrase key follows from the
				// instruction type alone.
				result = GetPhrase(type);
				return _getAnnouncement(result, this);
			}
		}
	}
}
