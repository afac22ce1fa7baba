using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase {
	/// <summary>
	/// 地图质量，重新绘制地图时渲染使用的枚举。
	/// </summary>
	public enum MapQuality {
		/// <summary>
		/// Values are passed by number, so existing numbers must stay fixed.
		/// </summary>
		Panning = 0,
		Fast = 1,
		Good = 2,
		Perfect = 3,
		FastStreets = 4,
	}

	/// <summary>
	/// 用于确认地图是否已完成渲染的委托。
	/// </summary>
	public delegate void MapProgress(IMap caller, bool isComplete);

	/// <summary>
	/// 地图投射支持的投射类型的枚举。
	/// </summary>
	public enum MapProjectionType {
		Mercator,
		Lambert
	}

	/// <summary>
	/// 用于跟踪鼠标事件的委托。
	/// </summary>
	public delegate void MouseEventHandler(object sender, MouseEventArgs e);
	/// <summary>
	/// 跟踪键盘事件的委托。
	/// </summary>
	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	/// <summary>
	/// 地图透视的状态是2D和2.5D。
	/// </summary>
	public enum MapPerspective {
		/// <summary>
		/// 传统2D视图
		/// </summary>
		TwoD,
		/// <summary>
		/// 稍微扭曲的2D
		/// </summary>
		TwoPointFiveD,
	}

	/// <summary>
	/// 路线器设置的枚举。
	/// </summary>
	public enum ExpansionFlags {
		/// <summary>
		/// Bit flags; values may be combined with bitwise OR and each must stay a distinct power of
		/// two.
		/// </summary>
		ContinuesOnGeoBaseStreetChange = 0x1,
		ContinuesOnSpeedLimitChange = 0x2,
		ContinuesOnCompassNameChange = 0x4,
		ContinuesOnNameChange = 0x8,
		ContinuesWhenHittingLinkCap = 0x10,
	}

	/// <summary>
	/// 用于获取时间的委托。
	/// </summary>
	public delegate DateTime GetTimeDelegate();

	/// <summary>
	/// 用于处理回调的委托
	/// </summary>
	delegate void Callback();

	/// <summary>
	/// 用于添加层覆盖的委托
	/// </summary>
	delegate void AddLayerOverlayDelegate(int source, int target, int alpha, int mode);

	/// <summary>
	/// This struct is used for holding confidence weights against each part of a geocoded address.
	/// </summary>
	[JSONSerializable]
	public struct ConfidenceScores {
		/// <summary>
		/// Each field is serialized by its own attribute; a field without one is left out of the
		/// JSON output.
		/// </summary>
		[Serialize]
		public float Number;
		[Serialize]
		public float TypeBefore;
		[Serialize]
		public float Prefix;
		[Serialize]
		public float Name;
		[Serialize]
		public float Suffix;
		[Serialize]
		public float TypeAfter;
		[Serialize]
		public float City;
		[Serialize]
		public float Region;
		[Serialize]
		public float Postcode;
		[Serialize]
		public float Subregion;
	}

	/// <summary>
	/// This enum is used for holding lower bounds for ConfidenceScores ratings.
	/// </summary>
	public enum ConfidenceLevel {
		/// <summary>
		/// Ordered so a higher number means a stricter lower bound on confidence.
		/// </summary>
		None = 0,
		Low = 1,
		Medium = 2,
		High = 3
	}
}
