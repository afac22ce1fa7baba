/*
 * Two internal flag patch modes, Mask and Replace, valued 0 and 1.
 */
namespace Zennetia.GeoBase.Normalization.Patching
{
	internal enum FlagPatchMode
	{
		Mask,
		Replace,
	}
}
