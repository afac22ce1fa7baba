namespace Zennetia.GeoBase.Traffic
{
	/// <summary>
	/// Any source of traffic: by TMC, by link, in batches or native.
	/// </summary>
	public interface IGenericTrafficSource
	{
	}
}
