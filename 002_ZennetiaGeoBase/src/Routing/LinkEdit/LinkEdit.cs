namespace Zennetia.GeoBase.Routing.LinkEdit
{
	public class LinkEdit
	{
		private Zennetia.GeoBase.Transactional.Table Table { get; set; }
		internal Zennetia.GeoBase.Transactional.Record Record { get; set; }

		/// <summary>
		/// Creates a new LinkEdit used to store an edit to the database
		/// </summary>
		/// <param name="table"></param>
		/// <param name="record"></param>
		internal LinkEdit(Zennetia.GeoBase.Transactional.Table table, Zennetia.GeoBase.Transactional.Record record)
		{
			Table = table;
			Record = record;
		}

		internal LinkEdit(Zennetia.GeoBase.Transactional.Table table, Zennetia.GeoBase.Transactional.Record record, int priority, ILinkEditSelection selection, int speed, SpeedUnit unit)
			: this(table, record)
		{
			Priority = priority;
			Selection = selection;
			SetSpeed(speed, unit);
		}

		private const int MAX_SPEED_MPH = 254;

		/// <summary>
		/// Priority decides which LinkEdit takes precedence in the case that multiple edits apply
		/// </summary>
		public int Priority
		{
			// The record stores the value as a long, so it is unboxed as long before narrowing to
			// int.
			get { return (int)(long)Record["priority"]; }
			set { Record["priority"] = value; }
		}

		/// <summary>
		/// Selection determines what links the given edit will apply to
		/// </summary>
		public ILinkEditSelection Selection
		{
			get
			{
				// The type is resolved only within the executing assembly. The selection class
				// needs a constructor that takes a single string, which may be non-public.
				var type = System.Reflection.Assembly.GetExecutingAssembly().GetType((string)Record["type"]);
				const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
				var ctor = type.GetConstructor(flags, null, new[] { typeof(string) }, null);
				return (ILinkEditSelection)ctor.Invoke(new object[] { (string)Record["selection"] });
			}
			set
			{
				// This must stay paired with the getter. The setter writes the full type name and
				// a ToString form that the string constructor can parse back.
				Record["type"] = value.GetType().FullName;
				Record["selection"] = value.ToString();
			}
		}

		/// <summary>
		/// Sets the edited link speed to the given value in the given units
		/// </summary>
		/// <param name="speed"></param>
		/// <param name="unit"></param>
		public void SetSpeed(int speed, SpeedUnit unit)
		{
			// The conversion is truncated to whole mph before clamping. For example, 500 km/h
			// becomes 254.
			var speedMph = (int)MathUtil.ConvertUnits(speed, unit, SpeedUnit.MilesPerHour);
			if (speedMph > MAX_SPEED_MPH)
			{
				speedMph = MAX_SPEED_MPH;
			}
			// Any negative input is stored as -1 regardless of its size. This test uses the
			// original speed, not the converted one.
			if (speed < 0)
			{
				speedMph = -1;
			}
			Record["speed"] = speedMph;
		}

		/// <summary>
		/// Returns the speed contained within the LinkEdit in the given units
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public double GetSpeed(SpeedUnit unit)
		{
			// The speed is stored in mph as a long, and a -1 marker is converted like any other
			// value.
			return MathUtil.ConvertUnits((long)Record["speed"], SpeedUnit.MilesPerHour, unit);
		}
	}

	public class LinkEditWarning
	{
		/// <summary>
		/// Contains the offending edit
		/// </summary>
		public LinkEdit Edit { get; internal set; }

		/// <summary>
		/// Explains what is wrong with the LinkEdit
		/// </summary>
		public string Message { get; internal set; }

		internal LinkEditWarning(LinkEdit edit, string message)
		{
			this.Edit = edit;
			this.Message = message;
		}
	}
}
