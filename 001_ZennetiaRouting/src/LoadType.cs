namespace Zennetia.Routing {
	/// <summary>
	/// Each value is a single bit, so several load types can be combined; the gaps at the top are
	/// unassigned.
	/// </summary>
	[System.Flags]
	public enum LoadType {
		NonHazardous = 0x0001, //Non Hazardous goods (e.g foodstuffs)
		Hazardous = 0x0002, //Hazardous.  Please see Hazmat classes 1.1 - 9 (Key = 1000) and I. 
		Agricultural = 0x0004, //Agricultural
		BuildingMaterials = 0x0008, //Building Materials
		NaturalResource = 0x0010, //Natural Resource
		Hazmat1 = 0x0020, // Hazmat Explosives (class 1)
		Hazmat2 = 0x0040, // Hazmat Gases (class 2)
		Hazmat3 = 0x0080, // Hazmat Flammable Liquids (class 3)
		Hazmat4 = 0x0100, // Hazmat Flammable Solids (class 4)
		Hazmat5 = 0x0200, // Hazmat Oxidizers and Organic Peroxides (class 5)
		Hazmat6 = 0x0400, // Hazmat Toxic Substances (class 6)
		Hazmat7 = 0x0800, // Hazmat Radioactive Substances (class 7)
		Hazmat8 = 0x1000, // Hazmat Corrosive Substances (class 8)
		Hazmat9 = 0x2000, // Hazmat Miscellaneous Dangerous Goods (class 9)
		HazmatI = 0x4000, // Hazmat Limited Quantities or Not Regulated (no class)
		SanitaryWaste = 0x8000, // Sanitary Waste
		GoodsHarmfulToWater = 0x10000, // Goods Harmful to Water (e.g oil, fertilisers)
		Coal = 0x20000, // Coal
		Forestry = 0x40000, // Forestry
		Sand = 0x80000, // Sand
		Gravel = 0x100000, // Gravel
	}
}
