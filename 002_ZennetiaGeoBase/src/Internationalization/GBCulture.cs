namespace Zennetia.GeoBase.Internationalization
{
	/// <summary>A language the directions and announcements are available in, as Settings.GetAvailableCultures lists them.</summary>
	public class GBCulture
	{
		public GBCulture(string id, string description)
		{
			Id = id;
			Description = description;
		}

		/// <summary>The culture name, for example "en-US".</summary>
		public string Id { get; private set; }

		public string Description { get; private set; }
	}
}
