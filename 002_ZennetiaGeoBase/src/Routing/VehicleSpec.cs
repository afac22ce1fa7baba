/*
 * Describes a vehicle for routing: dimensions in centimeters, weights in kilograms, axle and
 * trailer counts, a vehicle type, and a fixed table of up to 20 loads. The attributes mark its
 * fields for JSON and native-struct serialization, with the load table marshalled as an inline
 * array of LoadLength elements. Load entries are read and written by index through range-checked
 * methods, and XML encoding is delegated to VehicleSpecEncodingXml. Because this is a struct whose
 * Load field is an array, copies made after the array exists share the same load entries.
 */
using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Routing
{
[JSONSerializable]
[MakeNativeStruct("vehiclespecstructure.h", "VehicleSpec")]
public struct VehicleSpec
{
	/// <summary>
	/// Capacity of the load table, and also the marshalled array size, so valid load numbers are 0
	/// to 19.
	/// </summary>
	public const int LoadLength = 20;
	[Serialize, OptionalMember]
	public Int32 Height_cm;
	[Serialize, OptionalMember]
	public Int32 Width_cm;
	[Serialize, OptionalMember]
	public Int32 Length_cm;
	[Serialize, OptionalMember]
	public Int32 MaxTrailerLength_cm;
	[Serialize, OptionalMember]
	public Int32 TractorLength_cm;
	[Serialize, OptionalMember]
	public Int32 KingpinToLastAxle_cm;
	[Serialize, OptionalMember]
	public Int32 KingpinToMiddleOfLastTandem_cm;
	[Serialize, OptionalMember]
	public Int32 KingpinToEnd_cm;
	[Serialize, OptionalMember]
	public Int32 GrossWeight_kg;
	[Serialize, OptionalMember]
	public Int32 MaxAxleWeight_kg;
	[Serialize, OptionalMember]
	public Int32 UnladenWeight_kg;
	[Serialize, OptionalMember]
	public Int32 MaxTandemAxleWeight_kg;
	[Serialize, OptionalMember]
	public Int32 MaxTridemAxleWeight_kg;
	[Serialize, OptionalMember]
	public Int32 WeightPerInchWidthOfTire_kg;
	[Serialize, OptionalMember]
	public Int32 NumberOfAxles;
	[Serialize, OptionalMember]
	public Int32 NumberOfAxlesOnTrailers;
	[Serialize, OptionalMember]
	public Int32 NumberOfWheels;
	[Serialize, OptionalMember]
	public Int32 NumberOfTrailers;
	[Serialize, OptionalMember, CustomNativeName("VehicleTypeValue", true)]
	public VehicleType VehicleType;
	/// <summary>
	/// One more than the highest load number set, which limits the entries GetHashCode reads.
	/// </summary>
	[Serialize, OptionalMember, CustomNativeName("LoadCount", true)]
	internal uint LoadCount;
	[Serialize, OptionalMember, CustomNativeName("Load", true), MarshalAs (UnmanagedType.ByValArray, SizeConst = LoadLength)]
	internal LoadElementType[] Load;

	public void GetLoadInfo(int loadNum, out LoadType type, out uint kg)
	{
		CheckLoadNumRange(loadNum);
		// An unallocated table reads as no load with 0 kg.
		if (Load == null)
		{
			type = LoadType.None;
			kg = 0;
			return;
		}
		type = Load [loadNum].LoadType;
		kg = Load [loadNum].LoadWeight;
	}

	public void SetLoadInfo(int loadNum, LoadType type, uint kg)
	{
		CheckLoadNumRange(loadNum);
		// The table is allocated on the first write. A copy of this struct made earlier keeps Load
		// as null.
		if (Load == null)
			Load = new LoadElementType[LoadLength];
		// Only grows. Setting load 4 on an empty spec makes LoadCount 5, and loads 0 to 3 read as
		// their default values.
		if (loadNum >= LoadCount)
			LoadCount = (uint)(loadNum + 1);
		Load [loadNum].LoadType = type;
		Load [loadNum].LoadWeight = kg;
	}

	static void CheckLoadNumRange(int LoadNumber)
	{
		if (LoadNumber < 0 || LoadNumber >= LoadLength)
			throw new InvalidLoadNumberException("loadNum", LoadNumber, "Load number must be between 0 and " + (LoadLength - 1));
	}

	public static VehicleSpec FromXml(XmlNode node)
	{
		return VehicleSpecEncodingXml.DecodeVehicleSpec(node, node);
	}
	
	public void ToXml(XmlNode parent)
	{
		VehicleSpecEncodingXml.EncodeVehicleSpec (this, parent);
	}

	public override int GetHashCode()
	{
		var ret = VehicleType.GetHashCode();
		// Loads whose type is LoadType.None are skipped, so they do not affect the hash.
		for (int i = 0; i < LoadCount; i++)
		{
			uint kg;
			LoadType type;
			GetLoadInfo(i, out type, out kg);
			if (type != LoadType.None)
			{
				ret *= 17;
				ret += type.GetHashCode();
				ret *= 17;
				ret += kg.GetHashCode();
			}
		}
		
		// Each field is folded in as ret = ret × 17 + field hash, so field order changes the
		// result.
		ret *= 17;
		ret += Height_cm.GetHashCode();
		ret *= 17;
		ret += Width_cm.GetHashCode();
		ret *= 17;
		ret += Length_cm.GetHashCode();
		ret *= 17;
		ret += MaxTrailerLength_cm.GetHashCode();
		ret *= 17;
		ret += TractorLength_cm.GetHashCode();
		ret *= 17;
		ret += KingpinToLastAxle_cm.GetHashCode();
		ret *= 17;
		ret += KingpinToMiddleOfLastTandem_cm.GetHashCode();
		ret *= 17;
		ret += KingpinToEnd_cm.GetHashCode();
		ret *= 17;
		ret += GrossWeight_kg.GetHashCode();
		ret *= 17;
		ret += MaxAxleWeight_kg.GetHashCode();
		ret *= 17;
		ret += UnladenWeight_kg.GetHashCode();
		ret *= 17;
		ret += MaxTandemAxleWeight_kg.GetHashCode();
		ret *= 17;
		ret += MaxTridemAxleWeight_kg.GetHashCode();
		ret *= 17;
		ret += WeightPerInchWidthOfTire_kg.GetHashCode();
		ret *= 17;
		ret += NumberOfAxles.GetHashCode();
		ret *= 17;
		ret += NumberOfAxlesOnTrailers.GetHashCode();
		ret *= 17;
		ret += NumberOfWheels.GetHashCode();
		ret *= 17;
		ret += NumberOfTrailers.GetHashCode();
		return ret;
	}
}
}
