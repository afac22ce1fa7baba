using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing.Constraints;
using ConstraintLinks = Zennetia.GeoBase.Routing.ConstraintLinks;

namespace Zennetia.Routing.GeoBase
{
	/// <summary>
	/// Converts the engine's restriction records into the routing service's constraint model, one
	/// constraint per record.
	/// </summary>
	internal class ConstraintMarshaller
	{
		/// <summary>
		/// The resulting links list always starts with fromLinkId, followed by the record's links
		/// in their given order.
		/// </summary>
		public IConstraint FromGeoBase(ConstraintLinks constraintLinks)
		{
			var fromLink = new Link(constraintLinks.fromLinkId);
			var links = constraintLinks.links.Select(linkId => new Link(linkId));
			var allLinks = new []{ fromLink }.Concat(links);
			var constraintEffects = new List<IConstraintEffect>();

			// A speed of zero means the links may not be used at all, so only a ForbiddenEffect is
			// added and no speed limit.
			if (constraintLinks.milesPerHour == 0)
			{
				constraintEffects.Add(new ForbiddenEffect());
			}
			else if (constraintLinks.milesPerHour != uint.MaxValue)
			{
				constraintEffects.Add(new SpeedLimitEffect(
						new Speed(Speed.Unit.MilesPerHour, constraintLinks.milesPerHour)));
			}

			var timePenalty = constraintLinks.TimePenalty;
			// TimeSpan.MaxValue is kept apart as MaximumPenaltyEffect rather than passed on as an
			// ordinary penalty; every constraint gets exactly one of the two penalty effects.
			if (timePenalty == TimeSpan.MaxValue)
			{
				constraintEffects.Add(new MaximumPenaltyEffect());
			}
			else
			{
				constraintEffects.Add(new TimePenaltyEffect(constraintLinks.TimePenalty));
			}
			// MaxStreetLink has been dropped

			return new Constraint(constraintLinks.conditions
				.Where(cb => cb.blockType != ConstraintBlockType.ctMaxStreets)
				.Select(cb => ConditionBlockToIConstraintCondition(cb)),
				constraintEffects,
				allLinks);
		}

		/// <summary>
		/// Maps one condition block to a condition. A/B/C-train, ctFuturePurpose and unknown block
		/// types throw instead of being skipped.
		/// </summary>
		static IConstraintCondition ConditionBlockToIConstraintCondition(ConditionBlock cb)
		{
			switch (cb.blockType)
			{
				case ConstraintBlockType.ctMultiLinkRestriction:
					return new MultiLinkCondition();
				case ConstraintBlockType.ctKeyAccess:
					return new KeyAccessCondition();
				case ConstraintBlockType.ctPreferredRoute:
					return new PreferredRouteCondition();
				case ConstraintBlockType.ctRestrictedRoute:
					return new RestrictedRouteCondition();
				case ConstraintBlockType.ctVehicleType:
					var vehicleType = (Zennetia.GeoBase.Routing.VehicleType)cb.blockValue;
					return new VehicleTypeCondition(new VehicleTypeMarshaller().FromGeoBase(vehicleType));
				case ConstraintBlockType.ctStartEndTime:
					// blockValue packs three 7-bit fields: start quarter-hour in bits 0-6, end in
					// bits 8-14 and the day mask in bits 16-22. For example, 0x05_40_20 gives
					// start 32 (8:00), end 64 (16:00) and days 0x05.
					var startMinute = (byte)(0x7F & cb.blockValue);
					var endMinute = (byte)(0x7F & (cb.blockValue >> 8));
					var daysMask = (byte)(0x7F & (cb.blockValue >> 16));
					// Each unit is 15 minutes, so the largest field value, 127, gives 31h45m.
					var startTimeSpan = new TimeSpan(0, 15*startMinute, 0);
					var endTimeSpan = new TimeSpan(0, 15*endMinute, 0);
					var blockedDays = (DayMaskCondition.DaysOfWeekFlag)daysMask;
					// The end time is passed before the start time, matching the argument order
					// this constructor expects.
					return new DayMaskCondition(endTimeSpan, startTimeSpan, blockedDays);
				case ConstraintBlockType.ctMaxWeight:
					return new GrossWeightCondition(new Weight(Weight.Unit.Kilogram,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.ctMaxWeightPerAxle:
					return new WeightPerAxleCondition(new Weight(Weight.Unit.Kilogram,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.ctMaxTandemWeight:
					return new TandemAxleWeightCondition(new Weight(Weight.Unit.Kilogram,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.ctMaxTridemWeight:
					return new TridemAxleWeightCondition(new Weight(Weight.Unit.Kilogram,
							WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.ctUnladenWeight:
					return new UnladenWeightCondition(new Weight(Weight.Unit.Kilogram,
							WeightBlockValueToKg(cb.blockValue)));
				// Length blocks are read as whole feet with no scaling.
				case ConstraintBlockType.ctVehicleLength:
					return new LengthCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctDistOverhangAxle:
					return new ExtremeAxleLengthCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctMaxTrailerLength:
					return new MaxTrailerLengthCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctMinTrailerLength:
					return new MinTrailerLengthCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctTractorInnerLength:
					return new TractorLengthCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctOverallDistKingpinToLastAxle:
					return new KingpinToLastAxleCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctKingpinToCenterOfLastTandem:
					return new KingpinToMiddleOfLastTandemCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctOverallDistKingpinToEnd:
					return new KingpinToEndCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctVehicleWidth:
					return new WidthCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctVehicleHeight:
					return new HeightCondition(new Distance(Distance.Unit.Feet, cb.blockValue));
				case ConstraintBlockType.ctAxleCount:
					return new MaxNumberOfAxlesCondition((int)cb.blockValue);
				case ConstraintBlockType.ctAxleCountMinimum:
					return new MinNumberOfAxlesCondition((int)cb.blockValue);
				case ConstraintBlockType.ctTrailerAxleCountMinimum:
					return new MinNumberOfTrailerAxlesCondition((int)cb.blockValue);
				case ConstraintBlockType.ctTrailerAxleCountMaximum:
					return new MaxNumberOfTrailerAxlesCondition((int)cb.blockValue);
				case ConstraintBlockType.ctWheelCount:
					return new MaxNumberOfWheelsCondition((int)cb.blockValue);
				case ConstraintBlockType.ctTrailerCount:
					return new MaxNumberOfTrailersCondition((int)cb.blockValue);
				case ConstraintBlockType.ctTrailerCountMin:
					return new MinNumberOfTrailersCondition((int)cb.blockValue);
				case ConstraintBlockType.ctABTrain:
				case ConstraintBlockType.ctBCTrain:
				case ConstraintBlockType.ctTrain:
					throw new NotSupportedException(
						"A/B/C-train converter constraints not current supported");
				case ConstraintBlockType.ctLoadCountMin:
				case ConstraintBlockType.ctLoadCountMax:
				case ConstraintBlockType.ctLoadClass:
				case ConstraintBlockType.ctLoadCategory:
				case ConstraintBlockType.ctLoadDivision:
				case ConstraintBlockType.ctLoadCarryClass:
				case ConstraintBlockType.ctLoadLimitedAccess:
				case ConstraintBlockType.ctLoadAccessRestricted:
				case ConstraintBlockType.ctLoadAccessIndustrial:
				case ConstraintBlockType.ctLoadWeightMin:
				case ConstraintBlockType.ctLoadWeightMax:
				case ConstraintBlockType.ctLoadVehicleRestricted:
				case ConstraintBlockType.ctLoadUnitRestricted:
				case ConstraintBlockType.ctLoadExpress:
				case ConstraintBlockType.ctLoadBicycleMinRatio:
				case ConstraintBlockType.ctLoadMinRatio:
				case ConstraintBlockType.ctLoadDaytimeLit:
				case ConstraintBlockType.ctLoadImpassable:
					// Every load block is turned into a kilogram weight through the same 7-bit
					// weight decoding, whatever its load type.
					return new LoadCondition(BlockTypeToLoadType(cb.blockType),
							new Weight(Weight.Unit.Kilogram, WeightBlockValueToKg(cb.blockValue)));
				case ConstraintBlockType.ctMaxStreets:
					throw new NotSupportedException("Condition is deprecated");
				case ConstraintBlockType.ctRoutingAccessKey:
					return new CustomRoutingAccessKeyCondition();
				case ConstraintBlockType.ctFuturePurpose:
					throw new NotSupportedException("Constraint condition details not clear");
				default:
					var name = Enum.GetName(typeof(ConstraintBlockType), cb.blockType);
					throw new NotImplementedException("Unhandled ConstraintBlockType condition: " + name);
			}
		}

		/// <summary>
		/// Only the low 7 bits are kept and counted in tens of kilograms, so results range from 0
		/// to 1270. For example, 0x85 gives 5 * 10 = 50 kg.
		/// </summary>
		static int WeightBlockValueToKg(int blockValue)
		{
			return (blockValue & 0x7F)*10;
		}

		/// <summary>
		/// This covers the same ctLoad* block types listed in ConditionBlockToIConstraintCondition;
		/// any other block type throws.
		/// </summary>
		static LoadType BlockTypeToLoadType(ConstraintBlockType blockType)
		{
			switch (blockType)
			{
				case ConstraintBlockType.ctLoadCountMin:
					return LoadType.CountMinimum;
				case ConstraintBlockType.ctLoadCountMax:
					return LoadType.CountMaximum;
				case ConstraintBlockType.ctLoadClass:
					return LoadType.RoadClass;
				case ConstraintBlockType.ctLoadCategory:
					return LoadType.RoadCategory;
				case ConstraintBlockType.ctLoadDivision:
					return LoadType.RoadDivision;
				case ConstraintBlockType.ctLoadCarryClass:
					return LoadType.CarryClass;
				case ConstraintBlockType.ctLoadLimitedAccess:
					return LoadType.LimitedAccess;
				case ConstraintBlockType.ctLoadAccessRestricted:
					return LoadType.AccessRestricted;
				case ConstraintBlockType.ctLoadAccessIndustrial:
					return LoadType.AccessIndustrial;
				case ConstraintBlockType.ctLoadWeightMin:
					return LoadType.WeightMinimum;
				case ConstraintBlockType.ctLoadWeightMax:
					return LoadType.WeightMaximum;
				case ConstraintBlockType.ctLoadVehicleRestricted:
					return LoadType.VehicleRestricted;
				case ConstraintBlockType.ctLoadUnitRestricted:
					return LoadType.UnitRestricted;
				case ConstraintBlockType.ctLoadExpress:
					return LoadType.Express;
				case ConstraintBlockType.ctLoadBicycleMinRatio:
					return LoadType.BicycleMinimumRatio;
				case ConstraintBlockType.ctLoadMinRatio:
					return LoadType.MinimumRatio;
				case ConstraintBlockType.ctLoadDaytimeLit:
					return LoadType.DaytimeLit;
				case ConstraintBlockType.ctLoadImpassable:
					return LoadType.Impassable;
				default:
					var name = Enum.GetName(typeof(ConstraintBlockType), blockType);
					throw new NotSupportedException("Load type not supported: " + name);
			}
		}
	}
}
