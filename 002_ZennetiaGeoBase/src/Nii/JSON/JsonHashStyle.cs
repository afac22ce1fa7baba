/*
 * Names three JSON hash styles, valued 0 to 2 in order.
 */
namespace Zennetia.GeoBase.Nii.JSON
{
	internal enum JsonHashStyle
	{
		Ruby,
		Javascript,
		StrictJavascript,
	}
}
