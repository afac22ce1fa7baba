/*
 * Both (0x3) is ToReference | FromReference combined.
 */
using System;

namespace Zennetia.GeoBase.Routing
{
	[Flags]
	public enum ConstraintLinkDirection
	{
		ToReference = 0x01,
		FromReference = 0x2,
		Both = 0x3,
	}
}
