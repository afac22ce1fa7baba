using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Interface for address including streetname, number, region etc
	/// </summary>
	[JSONSerializable]
	public class AddressEx
	{
		/// <summary>
		/// When set, m_addr is used only for the postcode; the other fields are copied from it once
		/// by the constructor.
		/// </summary>
		[Serialize] internal Address m_addr;

		/// <summary>
		/// //Array of the Names of the address, with descriptions of priority
		/// </summary>
		public NameDesc[] Names;

		/// <summary>
		/// Building number
		/// </summary>
		public int Number;

        internal GBMarshalHelper.gb_address m_gba;

		private string _postalcode;

		/// <summary>
		/// Postalcode of the address
		/// </summary>
		public string PostalCode
		{
			get
			{
				// Reads m_addr's postcode until some value has been assigned here; after that the
				// assigned value is returned.
				if (m_addr != null && _postalcode == null)
				{
					return m_addr.PostalCode;
				}
				else
				{
					return _postalcode;
				}
			}
			set { _postalcode = value; }
		}


		/// <summary>
		/// The city of the address
		/// </summary>
		public string City;

		/// <summary>
		/// The region of the address
		/// </summary>
		public string Region;

		/// <summary>
		/// The country of the address
		/// </summary>
		public Country Country;

		/// <summary>
		/// Empty AddressEx
		/// </summary>
		internal AddressEx()
		{
		}

		/// <summary>
		/// Basic Constructor for AddressEx
		/// </summary>
		/// <param name="number">Building number</param>
		/// <param name="streetnames">Building streetnames</param>
		/// <param name="city">City</param>
		/// <param name="region">Region</param>
		/// <param name="country">Country</param>
		/// <param name="postalcode">Postalcode</param>
		public AddressEx(int number, string[] streetnames, string city, string region, string postalcode,
		                 Country country)
		{
			Number = number;
            var namesNew = new List<NameDesc>();
			// streetnames[0] is read before the loop, so an empty array throws; an empty first
			// name still leaves the number and a trailing space.
			CatName = (number != -1 ? (number + " ") : "") + streetnames[0];

			for (int i = 0; i < streetnames.Length; i++)
			{
				if (streetnames[i] == "" || streetnames[i] == " ")
					continue; // remove empty names

				NameDesc nd = new NameDesc();
				nd.Name = streetnames[i];
				nd.Heading = HeadingEnum.NONE;
				nd.HighwayType = 0;
				nd.CurrentPosition = 0;
				namesNew.Add(nd);
                // Only names other than the first are bracketed, each one separately, e.g. 10 with
                // { "Main", "Oak" } gives "10 Main/[Oak]".
                if (i != 0)
					CatName = CatName + "/[" + streetnames[i] + "]";
			}

			Names = namesNew.ToArray();
			City = city;
			Region = region;
			PostalCode = postalcode;
			Country = country;
		}

		/// <summary>
		/// Basic Constructor for AddressEx
		/// </summary>
		/// <param name="gba">gb_address of empty gb_address.</param>
		internal AddressEx(GBMarshalHelper.gb_address gba)
		{
			m_gba = gba;
			// Only Number, City, Region and Country are copied; Names, CatName and PostalCode stay
			// unset.
			m_addr = GBMarshalHelper.gb_addressToAddress(m_gba);
			Number = m_addr.Number;
			City = m_addr.City;
			Region = m_addr.Region;
			Country = m_addr.Country;
		}


		/// <summary>
		/// the street name and number combined
		/// </summary>
		public string CatName;

		/// <summary>
		/// Simple class to hold the name info of an address
		/// </summary>
		[Unobfuscated]
		public class NameDesc
		{
			/// <summary>
			/// Name of the street
			/// </summary>
			public string Name;

			/// <summary>
			/// The Heading info
			/// </summary>
			public HeadingEnum Heading;

			/// <summary>
			/// Highway type of the street
			/// </summary>
			public int HighwayType;

			/// <summary>
			/// The current position of the carrot
			/// </summary>
			public int CurrentPosition;

			/// <summary>
			/// Short string version of the NameDesc
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return String.Format("{0} {1}", Name, Heading);
			}
		}

		/// <summary>
		/// Used for Json serialization
		/// </summary>
		[MakeNativeEnum("Heading_gen.h", "heading_e", "Heading_")]
		public enum HeadingEnum
		{
			/// <summary>
			/// No heading
			/// </summary>
            NONE = 0,
			/// <summary>
			/// North Heading
			/// </summary>
            NORTH = 1,
			/// <summary>
			/// South heading
			/// </summary>
            SOUTH = 2,
			/// <summary>
			/// West heading
			/// </summary>
            WEST = 3,
			/// <summary>
			/// East heading
			/// </summary>
			EAST = 4,
		} ;
	}
}
