/*
 * Converts an engine constraint record into a routing constraint made of the links it covers, the
 * effects it applies and the conditions under which it applies. FromGeoBase builds the links and
 * effects directly from the record's speed and time-penalty fields. It then maps each non-None
 * condition block through ConditionBlockToIConstraintCondition, which reads the block's integer
 * according to its type: as a vehicle type, a packed time window, a weight, a length or a count.
 * Load blocks get their load kind from BlockTypeToLoadType. A block type with no mapping throws
 * when the condition sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing.Constraints;
using ConstraintLinks = Zennetia.GeoBase.Routing.ConstraintLinks;

namespace Zennetia.Routing.GeoBase
{
	/// <summary>
	/// Holds no state, so a fresh instance can be made for each conversion.
	/// </summary>
	internal class ConstraintMarshaller
	{
		/// <summary>
		/// Effects are built eagerly, but links and conditions are passed on as lazy LINQ
		/// sequences. Condition mapping, and any exception it throws, runs only when the receiver
		/// enumerates them, and again on each enumeration.
		/// </summary>
		public IConstraint FromGeoBase(ConstraintLinks constraintLinks)
		{
			var fromLink = new Link(constraintLinks.fromLinkId);
			var links = constraintLinks.links.Select(linkId => new Link(linkId));
			// The from-link always comes first, followed by the record's links in stored order;
			// e.g. fromLinkId 7 with links [8, 9] gives 7, 8, 9.
			var allLinks = new []{ fromLink }.Concat(links);
			var constraintEffects = new List<IConstraintEffect>();

			// milesPerHour has three meanings: 0 forbids travel, uint.MaxValue adds no speed
			// effect at all, and any other value, e.g. 45, becomes a 45 mph limit.
			if (constraintLinks.milesPerHour == 0)
			{
				constraintEffects.Add(new ForbiddenEffect());
			}
			else if (constraintLinks.milesPerHour != uint.MaxValue)
			{
				constraintEffects.Add(new SpeedLimitEffect(
						new Speed(Speed.Unit.MilesPerHour, constraintLinks.milesPerHour)));
			}

			// Exactly one penalty effect is always added: TimeSpan.MaxValue becomes the maximum
			// penalty, and any other span, zero included, becomes an ordinary time penalty of that
			// length.
			var timePenalty = constraintLinks.TimePenalty;
			if (timePenalty == TimeSpan.MaxValue)
			{
				constraintEffects.Add(new MaximumPenaltyEffect());
			}
			else
			{
				constraintEffects.Add(new TimePenaltyEffect(constraintLinks.TimePenalty));
			}
			// None blocks carry no condition and are dropped

			return new Constraint(constraintLinks.conditions
				.Where(cb => cb.blockType != ConstraintBlockType.None)
				.Select(cb => ConditionBlockToIConstraintCondition(cb)),
				constraintEffects,
				allLinks);
		}

		/// <summary>
		/// Maps one condition block to a condition. A/B/C-train and unknown block
		/// types throw instead of being skipped.
		/// </summary>
		static IConstraintCondition ConditionBlockToIConstraintCondition(ConditionBlock cb)
		{
			// The block type alone decides how cb.blockValue is interpreted; the same integer
			// means different things in different cases.
			switch (cb.blockType)
			{
				case ConstraintBlockType.MultiLink:
					return new MultiLinkCondition();
				case ConstraintBlockType.KeyAccess:
					return new KeyAccessCondition();
				case ConstraintBlockType.PreferredRoute:
					return new PreferredRouteCondition();
				case ConstraintBlockType.Restricted:
					return new RestrictedRouteCondition();
				case ConstraintBlockType.VehicleType:
					// The raw block value is cast to the engine's vehicle type enum and then
					// translated by VehicleTypeMarshaller.
					var vehicleType = (Zennetia.GeoBase.Routing.VehicleType)cb.blockValue;
					return new VehicleTypeCondition(new VehicleTypeMarshaller().FromGeoBase(vehicleType));
				case ConstraintBlockType.DayMask:
					// DayMask packs three 7-bit fields into one integer: bits 0-6 hold the start,
					// bits 8-14 the end and bits 16-22 the day flags; the 0x7F masks drop every
					// other bit.
					var startMinute = (byte)(0x7F & cb.blockValue);
					var endMinute = (byte)(0x7F & (cb.blockValue >> 8));
					var daysMask = (byte)(0x7F & (cb.blockValue >> 16));
					// Times count 15-minute steps, so each field spans 0 to 127 steps, or 0 to
					// 1905 minutes. For example, 0x7F4820 gives start 0x20 = 32 steps = 8 h, end
					// 0x48 = 72 steps = 18 h, and day bits 0x7F.
					var startTimeSpan = new TimeSpan(0, 15*startMinute, 0);
					var endTimeSpan = new TimeSpan(0, 15*endMinute, 0);
					var blockedDays = (DayMaskCondition.DaysOfWeekFlag)daysMask;
					// The constructor takes the end time before the start time, then the day
					// flags; keep that order if either side changes.
					return new DayMaskCondition(endTimeSpan, startTimeSpan, blockedDays);
				// All five weight blocks and the load blocks go through WeightBlockValueToKg, so a
				// change to the unit there affects each of them.
				case ConstraintBlockType.GrossWeight_kg:
					return new GrossWeightCondition(new Weight(Weight.Unit.Kg,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.WeightPerAxle_kg:
					return new WeightPerAxleCondition(new Weight(Weight.Unit.Kg,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.TandemAxleWeight_kg:
					return new TandemAxleWeightCondition(new Weight(Weight.Unit.Kg,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.TridemAxleWeight_kg:
					return new TridemAxleWeightCondition(new Weight(Weight.Unit.Kg,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.UnladenWeight_kg:
					return new UnladenWeightCondition(new Weight(Weight.Unit.Kg,
							WeightBlockValueToKg(cb.blockValue)));
				// Length blocks are read as whole centimetres, as their names say.
				case ConstraintBlockType.Length_cm:
					return new LengthCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.ExtremeAxleLength_cm:
					return new ExtremeAxleLengthCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.TrailerLength_cm:
					return new MaxTrailerLengthCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.TrailerLengthLTE_cm:
					return new MinTrailerLengthCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.TractorLength_cm:
					return new TractorLengthCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.KingpinToLastAxle_cm:
					return new KingpinToLastAxleCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.KingpinToMiddleOfLastTandem_cm:
					return new KingpinToMiddleOfLastTandemCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.KingpinToEnd_cm:
					return new KingpinToEndCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.Width_cm:
					return new WidthCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				case ConstraintBlockType.Height_cm:
					return new HeightCondition(new Distance(Distance.Unit.Centimeters, cb.blockValue));
				// Count blocks pass the raw integer through unchanged; whether it becomes a
				// minimum or a maximum is fixed by the case, not by the value.
				case ConstraintBlockType.NumberOfAxles:
					return new MaxNumberOfAxlesCondition(cb.blockValue);
				case ConstraintBlockType.NumberOfAxlesUpTo:
					return new MinNumberOfAxlesCondition(cb.blockValue);
				case ConstraintBlockType.NumberOfAxlesOnTrailersGTE:
					return new MinNumberOfTrailerAxlesCondition(cb.blockValue);
				case ConstraintBlockType.NumberOfAxlesOnTrailers:
					return new MaxNumberOfTrailerAxlesCondition(cb.blockValue);
				case ConstraintBlockType.NumberOfWheels:
					return new MaxNumberOfWheelsCondition(cb.blockValue);
				case ConstraintBlockType.NumberOfTrailers:
					return new MaxNumberOfTrailersCondition(cb.blockValue);
				case ConstraintBlockType.NumberOfTrailersMax:
					return new MinNumberOfTrailersCondition(cb.blockValue);
				case ConstraintBlockType.ATrainConverter:
				case ConstraintBlockType.BTrainConverter:
				case ConstraintBlockType.CTrainConverter:
					throw new NotSupportedException(
						"A/B/C-train converter constraints not current supported");
				case ConstraintBlockType.Hazmat_1_kg:
				case ConstraintBlockType.Hazmat_2_kg:
				case ConstraintBlockType.Hazmat_3_kg:
				case ConstraintBlockType.Hazmat_4_kg:
				case ConstraintBlockType.Hazmat_5_kg:
				case ConstraintBlockType.Hazmat_6_kg:
				case ConstraintBlockType.Hazmat_7_kg:
				case ConstraintBlockType.Hazmat_8_kg:
				case ConstraintBlockType.Hazmat_9_kg:
				case ConstraintBlockType.Hazmat_I_kg:
				case ConstraintBlockType.Hazmat_kg:
				case ConstraintBlockType.GoodsHarmfulToWater_kg:
				case ConstraintBlockType.Agriculture_kg:
				case ConstraintBlockType.Coal_kg:
				case ConstraintBlockType.BuildingMaterial_kg:
				case ConstraintBlockType.SanitaryWaste_kg:
				case ConstraintBlockType.SandOrGravel_kg:
				case ConstraintBlockType.NaturalResource_kg:
					// Every load block is turned into a kilogram weight the same way, whatever its
					// load type.
					return new LoadCondition(BlockTypeToLoadType(cb.blockType),
							new Weight(Weight.Unit.Kg, WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.None:
					throw new NotSupportedException("Condition is deprecated");
				case ConstraintBlockType.CustomRoutingAccessKey:
					return new CustomRoutingAccessKeyCondition();
				// Enum.GetName returns null for a value with no defined name, and the message then
				// ends after the colon.
				default:
					var name = Enum.GetName(typeof(ConstraintBlockType), cb.blockType);
					throw new NotImplementedException("Unhandled ConstraintBlockType condition: " + name);
			}
		}

		/// <summary>
		/// Weight blocks (*_kg) hold whole kilograms, so the value is taken as it is. For example,
		/// 36000 gives 36000 kg.
		/// </summary>
		static int WeightBlockValueToKg(int blockValue)
		{
			return blockValue;
		}

		/// <summary>
		/// This covers the same *_kg load block types listed in ConditionBlockToIConstraintCondition;
		/// any other block type throws.
		/// </summary>
		static LoadType BlockTypeToLoadType(ConstraintBlockType blockType)
		{
			// This switch mirrors the load cases in ConditionBlockToIConstraintCondition, so a
			// load block type added there must also be added here or the call reaches the default
			// and throws.
			switch (blockType)
			{
				case ConstraintBlockType.Hazmat_1_kg:
					return LoadType.Hazmat1;
				case ConstraintBlockType.Hazmat_2_kg:
					return LoadType.Hazmat2;
				case ConstraintBlockType.Hazmat_3_kg:
					return LoadType.Hazmat3;
				case ConstraintBlockType.Hazmat_4_kg:
					return LoadType.Hazmat4;
				case ConstraintBlockType.Hazmat_5_kg:
					return LoadType.Hazmat5;
				case ConstraintBlockType.Hazmat_6_kg:
					return LoadType.Hazmat6;
				case ConstraintBlockType.Hazmat_7_kg:
					return LoadType.Hazmat7;
				case ConstraintBlockType.Hazmat_8_kg:
					return LoadType.Hazmat8;
				case ConstraintBlockType.Hazmat_9_kg:
					return LoadType.Hazmat9;
				case ConstraintBlockType.Hazmat_I_kg:
					return LoadType.HazmatI;
				case ConstraintBlockType.Hazmat_kg:
					return LoadType.Hazardous;
				case ConstraintBlockType.GoodsHarmfulToWater_kg:
					return LoadType.GoodsHarmfulToWater;
				case ConstraintBlockType.Agriculture_kg:
					return LoadType.Agricultural;
				case ConstraintBlockType.Coal_kg:
					return LoadType.Coal;
				case ConstraintBlockType.BuildingMaterial_kg:
					return LoadType.BuildingMaterials;
				case ConstraintBlockType.SanitaryWaste_kg:
					return LoadType.SanitaryWaste;
				case ConstraintBlockType.SandOrGravel_kg:
					// SandOrGravel yields Sand and Gravel combined in one value, the only case
					// here that returns more than one load type.
					return LoadType.Sand | LoadType.Gravel;
				case ConstraintBlockType.NaturalResource_kg:
					return LoadType.NaturalResource;
				default:
					var name = Enum.GetName(typeof(ConstraintBlockType), blockType);
					throw new NotSupportedException("Load type not supported: " + name);
			}
		}
	}
}
