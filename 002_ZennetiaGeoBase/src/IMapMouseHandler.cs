namespace Zennetia.GeoBase
{
	/// <summary>
	/// 用于处理地图鼠标事件的接口。
	/// </summary>
	public interface IMapMouseHandler {
		/// <summary>
		/// 检查指定点是否命中此对象。
		/// </summary>
		/// <param name="x">点的x位置。</param>
        /// <param name="y">点的y位置。</param>
		/// <param name="aMap">使用的地图对象。</param>
		/// <returns>命中的鼠标处理对象，或为空</returns>
		IMapMouseHandler HitTest(int x, int y, IMap aMap);
		/// <summary>
		/// 接收鼠标事件的MapMouseEventsHandler对象。
		/// </summary>
		MapMouseEventsHandler MapMouseEventsHandler { get; }
	}
}
