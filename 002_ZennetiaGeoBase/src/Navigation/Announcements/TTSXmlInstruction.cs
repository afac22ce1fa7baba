/*
 * XML instruction whose clones stay TTS instructions and whose primary target street uses the full
 * Movement street name when the direction is a Movement.
 */
namespace Zennetia.GeoBase.Navigation.Announcements
{
	using Internal;
	using OpenGL;
	using Routing;

	[Unobfuscated]
	public class TTSXmlInstruction : XmlInstruction
	{
		public TTSXmlInstruction(GetAnnouncementDelegate ga)
			: base(ga)
		{
		}

		public TTSXmlInstruction(XmlInstruction clone)
			: base(clone)
		{
		}

		public override Instruction Clone()
		{
			return new TTSXmlInstruction(this);
		}

		public override string PrimaryTargetStreet
		{
			get
			{
				if (Dir as Movement != null)
				{
					var movement = (Movement)Dir;
					return movement.FullPrimaryTargetStreet;
				}

				// Otherwise it falls back to the nested direction's target street, or an empty
				// string when either level is null.
				if (Dir == null || Dir.Dir == null)
				{
					return string.Empty;
				}

				return Dir.Dir.TargetStreet;
			}
		}
	}
}
