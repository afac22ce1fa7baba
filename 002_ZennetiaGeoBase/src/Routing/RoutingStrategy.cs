using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoFence;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing.LinkEdit;
using Zennetia.GeoBase.Traffic;

namespace Zennetia.GeoBase.Routing
{
/// <summary>
/// Routing logic is controlled, by the internal Routing engine, by one of a number of routing strategies.
/// The three strategies currently available have the following properties.
/// <list type="table">
/// <listheader>
/// <term>Routing Strategy</term>
/// <description>Description</description>
/// </listheader>
/// <item>
/// <term>Shortest</term>
/// <description>Route based on travel distance</description>
/// </item>
/// <item>
/// <term>Fastest</term>
/// <description>Route that minimises travel time</description>
/// </item>
/// <item>
/// <term>Eco</term>
/// <description>See RouteEco class for details.</description>
/// </item>
/// </list>
/// </summary>
[JSONSerializable]
abstract public class RoutingStrategy : IDisposable
{
	/// <summary>Free the Unmanaged memory used by the RoutingStrategy. Automatically called by the Garbage collector.</summary>
	public abstract void Dispose();

	internal abstract IntPtr UnmanagedStrategy { get; }

	internal NetworkLoadingParamsData NetworkLoadingParams
	{
		get
		{
			// The getter refreshes the cached copy from the engine each time it is read.
			RoutingInterop.RoutingStrategyGetNetworkLoadingParameters(UnmanagedStrategy, out _NetworkLoadingParams); return _NetworkLoadingParams;
		}
		set
		{
			_NetworkLoadingParams = value;
			RoutingInterop.RoutingStrategySetNetworkLoadingParameters(UnmanagedStrategy, _NetworkLoadingParams);
		}
	}
	internal LazyNetworkLoadingParamsData LazyNetworkLoadingParams
	{
		get
		{
			// The getter refreshes the cached copy from the engine each time it is read.
			RoutingInterop.RoutingStrategyGetLazyNetworkLoadingParameters(UnmanagedStrategy, out _LazyNetworkLoadingParams); return _LazyNetworkLoadingParams;
		}
		set
		{
			_LazyNetworkLoadingParams = value;
			RoutingInterop.RoutingStrategySetLazyNetworkLoadingParameters(UnmanagedStrategy, _LazyNetworkLoadingParams);
		}
	}

	internal NetworkLoadingParamsData _NetworkLoadingParams;
	internal LazyNetworkLoadingParamsData _LazyNetworkLoadingParams;

	/// <summary>
	/// These are GeofenceCriteria used by Network File Master to choose whether to include a route.
	/// Use of this property in Network File Generation must not include keys not generated in Network Master.
	/// </summary>
	[Serialize(StartAtVersion = "4.10.0.0"), OptionalMember]
	public Set<string> CustomRoutingAccessKeys
	{
		get
		{
			return _customRoutingAccessKeys;
		}
		internal set
		{
			// A null value is stored as an empty set, and any other value is copied, so the
			// caller's set is not shared.
			_customRoutingAccessKeys = value == null ? new Set<string>() : new Set<string>(value);
		}
	}

	private bool m_enhancedShortestRouting;

	[Serialize, OptionalMember]
	protected bool EnhancedShortestRouting
	{
		get
		{
			return m_enhancedShortestRouting;
		}
		set
		{
			m_enhancedShortestRouting = value;
			// The flag is passed to the engine as 1 or 0.
			RoutingInterop.RoutingStrategyEnhanceShortestRouting(UnmanagedStrategy, value ? 1 : 0);
		}
	}

	internal CostModelDataStreetLinks StreetLinkCostModelData
	{
		get
		{
			CostModelDataStreetLinks model = new CostModelDataStreetLinks();
			RoutingInterop.RoutingStrategyGetCostModelDataStreetLinks(UnmanagedStrategy, out model);
			return model;
		}
		set
		{
			// The struct is copied into unmanaged memory for the native call and freed straight
			// afterwards. The engine must not keep the pointer.
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CostModelDataStreetLinks)));
			Marshal.StructureToPtr(value, ptr, false);
			RoutingInterop.RoutingStrategySetCostModelDataStreetLinks(UnmanagedStrategy, ptr);
			Marshal.FreeHGlobal(ptr);
		}
	}

	internal CostModelDataGeneral GeneralCostModelData
	{
		get
		{
			CostModelDataGeneral model = new CostModelDataGeneral();
			RoutingInterop.RoutingStrategyGetCostModelDataGeneral(UnmanagedStrategy, out model);
			return model;
		}
		set
		{
			// The same copy, call and free pattern is used as for street link data.
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CostModelDataGeneral)));
			Marshal.StructureToPtr(value, ptr, false);
			RoutingInterop.RoutingStrategySetCostModelDataGeneral(UnmanagedStrategy, ptr);
			Marshal.FreeHGlobal(ptr);
		}
	}

	internal CostModelDataUTurn UTurnCostModelData
	{
		get
		{
			var model = new CostModelDataUTurn();
			RoutingInterop.RoutingStrategyGetCostModelDataUTurn(UnmanagedStrategy, out model);
			return model;
		}
		set
		{
			// The same copy, call and free pattern is used as for street link data.
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CostModelDataUTurn)));
			Marshal.StructureToPtr(value, ptr, false);
			RoutingInterop.RoutingStrategySetCostModelDataUTurn(UnmanagedStrategy, ptr);
			Marshal.FreeHGlobal(ptr);
		}
	}

	internal double RoutePeripheralNonpenalizedRadiusKm
	{
		get
		{
			return RoutingInterop.RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm(UnmanagedStrategy);
		}
		set
		{
			RoutingInterop.RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm(UnmanagedStrategy, value);
		}
	}

	protected const int ConstraintViolationMaxPenaltySeconds = 300;
	protected const uint RoutingCostSecondsMultiplier = 100;
	private float m_extraProcessingRatio = 1;

	/// <summary>
	/// Prevent superlinks being expanded that are not used for navigation.  Slightly faster, but less accurate.
	/// </summary>
	[Serialize, OptionalMember]
	public float ExtraProcessingRatio
	{
		get
		{
			return m_extraProcessingRatio;
		}
		set
		{
			// Values outside 1..100 throw before any state changes, so the stored ratio and the
			// native value remain consistent.
			if (value < 1 || value > 100) throw new InvalidProcessingRatioException();
			m_extraProcessingRatio = value;
			// The engine receives the square root of the ratio, so the accepted range 1..100
			// becomes 1..10 natively. For example, a ratio of 25 sends 5.
			RoutingInterop.RoutingStrategyExtraProcessingRatio(UnmanagedStrategy, (float)Math.Sqrt(value));
		}
	}

	DeadendUTurnBehavior m_allowUTurnsAtDeadend;
	protected bool m_ignoreConstraints;
	private bool m_obeyPreferredConstraints;
	RoadCrossingBehavior m_roadCrossingBehavior;
	protected bool m_ignoreDrivingDirection;
	[Serialize, OptionalMember]
	internal string LinkEditBytesCompressed
	{
		set
		{
			// Link edits are skipped when the current repository is a GeoStream or when no value
			// is supplied.
			if (value == null || Repository.IsCurrentRepositoryGeoStream)
				return;

			SetLinkEdits(value);
		}
	}

	private void SetLinkEdits(string linkEditsCompressed)
	{
		// The Base64 text is decoded first, so a FormatException here is not wrapped as a
		// LinkEditException.
		var bytes = Convert.FromBase64String(linkEditsCompressed);
		try
		{
			using (var tempFile = new TempFile())
			{
				// The writer must be closed before CompiledLinkEdits.Create reads the temp file.
				// The file is deleted when tempFile is disposed.
				using (var writeStream = new System.IO.FileStream(tempFile.FileName, System.IO.FileMode.Open))
				{
					var writer = new System.IO.BinaryWriter(writeStream);
					writer.Write(bytes);
				}
				var edit = CompiledLinkEdits.Create(tempFile.FileName);
				LinkEdits = edit;
			}
		}
		catch (System.IO.IOException io)
		{
			throw new Exceptions.LinkEditException("The LinkEditBytes feature requires that the server has permissions to create and write a file in the user's %temp% directory. See inner Exception for more info.", io);
		}
	}

	internal static void CheckFunctionalClass(int funcClass)
	{
		// Functional classes are valid only in the range 1..6.
		if (funcClass > 6 || funcClass < 1)
			throw new InvalidFunctionalClassException();
	}

	internal static void CheckSpeedCategory(int speedCat)
	{
		// Speed categories are valid only in the range 1..8.
		if (speedCat > 8 || speedCat < 1)
			throw new InvalidSpeedCategoryException();
	}

	[Serialize, OptionalMember]
	internal VehicleType[] allowedVehicleTypes
	{
		get
		{
			// Index 0..5 holds functional classes 1..6. The setter requires an array of at least 6
			// entries.
			VehicleType[] types = new VehicleType[6];
			for (uint funcClass = 1; funcClass <= 6; funcClass++)
				RoutingInterop.RoutingStrategyGetAllowedVehicleTypes(UnmanagedStrategy, funcClass, out types[(int)funcClass - 1]);
			return types;
		}
		set
		{
			for (uint funcClass = 1; funcClass <= 6; funcClass++)
				RoutingInterop.RoutingStrategySetAllowedVehicleTypes(UnmanagedStrategy, funcClass, value[(int)funcClass - 1]);
		}
	}

	public void SetAllowedVehicleTypes(int funcClass, VehicleType vehicleType)
	{
		CheckFunctionalClass(funcClass);
		RoutingInterop.RoutingStrategySetAllowedVehicleTypes(UnmanagedStrategy, (uint)funcClass, vehicleType);
	}

	public VehicleType GetAllowedVehicleTypes(int funcClass)
	{
		CheckFunctionalClass(funcClass);
		VehicleType vehicleType;
		RoutingInterop.RoutingStrategyGetAllowedVehicleTypes(UnmanagedStrategy, (uint)funcClass, out vehicleType);
		return vehicleType;
	}

	CompiledLinkEdits m_LinkEdits;

	public CompiledLinkEdits LinkEdits
	{
		get
		{
			return m_LinkEdits;
		}
		set
		{
			m_LinkEdits = value;
			// Null detaches any link edits from the native strategy by passing IntPtr.Zero.
			if (m_LinkEdits != null)
				RoutingInterop.RoutingStrategySetLinkEdits(UnmanagedStrategy, m_LinkEdits.m_native);
			else
				RoutingInterop.RoutingStrategySetLinkEdits(UnmanagedStrategy, IntPtr.Zero);
		}
	}

	private bool m_allowUTurns = true;
	private bool _useFerries = true;
	Set<string> _customRoutingAccessKeys = new Set<string>();

	protected Dictionary<Country, RoutingProfile> _profiles = new Dictionary<Country, RoutingProfile>();

	protected RoutingProfile m_profile;
	protected RoutingProfile m_defaultProfile;

	[Serialize, OptionalMember]
	protected Hashtable Profiles
	{
		get
		{
			return new Hashtable(_profiles);
		}
		set
		{
			// XML keys arrive as country names and are parsed case-insensitively. An unknown name
			// makes Enum.Parse throw.
			foreach (DictionaryEntry entry in value)
				SetProfile((Country)Enum.Parse(typeof(Country), (string)entry.Key, true), (RoutingProfile)entry.Value);
		}
	}

	private bool m_useTollRoads = true;
	/// <summary>
	/// Default routing profile.
	/// </summary>
	[Obsolete("Use RegisterProfile")]
	public RoutingProfile DefaultProfile
	{
		get
		{
			return m_defaultProfile;
		}
		set
		{
			m_defaultProfile = value;
			// The default profile is registered natively under Country.Unknown but is not added to
			// _profiles.
			RoutingInterop.RoutingStrategySetProfile(UnmanagedStrategy, Country.Unknown, value.UnmanagedProfile);
		}
	}

	public void RegisterProfile(RoutingProfile profile, Country country, VehicleSpec vehicleSpec)
	{
		// The native call takes no spec, so vehicleSpec goes onto the native profile first.
		_profiles[country] = profile;
		RoutingInterop.RoutingUnmanagedProfileSetVehicleSpec(profile.UnmanagedProfile, vehicleSpec);
		RoutingInterop.RoutingStrategySetProfileWithVehicleSpec(UnmanagedStrategy, country, profile.UnmanagedProfile);
	}

	/// <summary>
	/// Apply the RoutingProfile to this strategy for default (Unknown) countries.
	/// </summary>
	[Obsolete("Use DefaultProfile")]
	public void SetProfile(RoutingProfile profile)
	{
		DefaultProfile = profile;
	}

	/// <summary>
	/// Apply a RoutingProfile to this strategy for a range of Countries.  
	/// Useful if multiple countries have the same routing profile.
	/// </summary>
	/// <param name="countries">An array of <see cref="Country"/>s these settings will be applied to.</param>
	/// <param name="profile"><see cref="RoutingProfile"/> that will be applied.</param><seealso cref="RoutingProfile"/>
	public void SetProfile(Country[] countries, RoutingProfile profile)
	{
		foreach (Country country in countries)
			SetProfile(country, profile);
	}

	/// <summary>
	/// Apply a RoutingProfile to this strategy for a given country.  If <paramref name="country"/> is Unknown
	/// this will override the defaultProfile.
	/// </summary>
	/// <param name="country"><see cref="Country"/> that this profile should be applied to.</param>
	/// <param name="profile"><see cref="RoutingProfile"/> that will be applied.</param><seealso cref="RoutingProfile"/>
	public void SetProfile(Country country, RoutingProfile profile)
	{
		RoutingProfile prev = null;
		// The native profile is replaced only when the country is new or a different profile
		// instance is supplied. Setting the same reference again does nothing.
		if (!_profiles.TryGetValue(country, out prev) || !Object.ReferenceEquals(prev, profile))
		{
			_profiles[country] = profile;
			RoutingInterop.RoutingStrategySetProfile(UnmanagedStrategy, country, profile.UnmanagedProfile);
		}
	}

	public RoutingProfile GetProfile(Country country)
	{
		RoutingProfile profile;
		// If no profile is registered for the country, m_defaultProfile is returned, which may be
		// null.
		if (!_profiles.TryGetValue(country, out profile))
			profile = m_defaultProfile;
		return profile;
	}

	internal bool HasProfiles
	{
		get
		{
			return _profiles != null && _profiles.Count > 0;
		}
	}

	/// <summary>
	/// Return the units the route returned by the RoutingStrategy is to be priced in
	/// </summary>
	public virtual RouteCostUnits CostUnits
	{
		get
		{
			return RouteCostUnits.Seconds;
		}
	}

	internal void CallSimpleCustom(LatLon LinkStart, LatLon LinkEnd, float length, IntPtr flags, IntPtr lastFlags, ulong link_id, LinkCost cumulativeCost, ref LinkCost linkCost, FeatureInfo streetOffset, uint linkNo, long ctime, int timezone, IntPtr uObj)
	{
		m_customSimple(new CustomRoutingInfo(LinkStart, LinkEnd, length, flags, lastFlags, link_id, cumulativeCost, streetOffset, linkNo, ctime, timezone), ref linkCost);
	}

	/// <summary>
	/// Calculate the arrival time for a given cost, if you started at <paramref name="start"/>
	/// </summary>
	/// <param name="start">When you start routing</param>
	/// <param name="cost">How long the routing takes</param>
	/// <returns></returns>
	public DateTime CalculateTimeAfter(DateTime start, LinkCost cost)
	{
		// Costs are stored in hundredths of a second, so the time is divided by 100. For example,
		// a Time of 12345 gives 123 seconds, and the remainder is truncated.
		return start.Add(new TimeSpan(0, 0, (int)(cost.Time / RoutingCostSecondsMultiplier)));
	}

	/// <summary>
	/// Instantiate a routing strategy
	/// </summary>
	protected RoutingStrategy()
	{
		// The key access wrapper is created once in the constructor and held in a readonly field,
		// so the same delegate instance stays alive for as long as the strategy does. Each
		// KeyAccessPredicate set passes that same wrapper to the engine.
		m_keyAccessPredicateInt = InvokeKeyAccessDelegate;
	}

	/// <summary>
	/// Allow or disallow U-Turns that are not at dead ends.  By default this is set to true.
	/// </summary>
	[Serialize, OptionalMember]
	public bool AllowUTurns
	{
		get
		{
			return m_allowUTurns;
		}
		set
		{
			m_allowUTurns = value;
			RoutingInterop.RoutingStrategyAllowUTurns(UnmanagedStrategy, m_allowUTurns);
		}
	}

	internal virtual bool CheckIllegalManeuvers
	{
		get
		{
			return true;
		}
	}

	internal DeadendUTurnBehavior AllowUTurnsAtDeadend
	{
		get
		{
			return m_allowUTurnsAtDeadend;
		}
		set
		{
			m_allowUTurnsAtDeadend = value;
			RoutingInterop.RoutingStrategyAllowUTurnsAtDeadend(UnmanagedStrategy, value);
		}
	}

	internal virtual bool AllowUTurn(bool isDeadend)
	{
		if (!isDeadend)
			return AllowUTurns;

		// This switch is reached only for dead ends. Non-dead-end U-turns follow AllowUTurns
		// alone.
		switch (AllowUTurnsAtDeadend)
		{
			case DeadendUTurnBehavior.Allowed:
				return true;
			case DeadendUTurnBehavior.Forbidden:
				return false;
			//Only check if a U-turn is taken at a dead end because of restricted road crossing
			//If we're allowing road crossings implicitly allow u-turns
			case DeadendUTurnBehavior.Implied:
			default:
				// With Implied, a dead-end U-turn is allowed when U-turns are on, or when road
				// crossing is not FullyRestricted.
				return AllowUTurns || (!AllowUTurns && RoadCrossingBehavior != RoadCrossingBehavior.Forbidden);
		}
	}

	/// <summary>
	/// Allow the route to violate time windows.
	/// </summary>
	[Serialize, OptionalMember]
	public bool IgnoreConstraints
	{
		get
		{
			return m_ignoreConstraints;
		}
		set
		{
			m_ignoreConstraints = value;
			// The native flag is the inverse of this property: it enables constraints.
			RoutingInterop.RoutingStrategyEnableConstraints(UnmanagedStrategy, !m_ignoreConstraints);
		}
	}

	/// <summary>
	/// Routing will be done honouring 'preferred' constraints before allowing a route with a constraint violation.	
	/// 'Preferred' constraints are only available for NAVTEQ network.
	/// If preferred constraint restrictions render a route impossible, no preferred constraint optimization will be applied.
	/// </summary>
	[Serialize, OptionalMember]
	public bool ObeyPreferredConstraints
	{
		get
		{
			return m_obeyPreferredConstraints;
		}
		set
		{
			m_obeyPreferredConstraints = value;
			RoutingInterop.RoutingStrategyObeyPreferredConstraints(UnmanagedStrategy, m_obeyPreferredConstraints);
		}
	}

	/// <summary>
	/// Ignore the driving direction when calculating a route.
	/// </summary>
	[Serialize, OptionalMember]
	public bool IgnoreDrivingDirection
	{
		get
		{
			return m_ignoreDrivingDirection;
		}
		set
		{
			m_ignoreDrivingDirection = value;
			RoutingInterop.RoutingStrategyIgnoreDrivingDirection(UnmanagedStrategy, m_ignoreDrivingDirection);
		}
	}

	/// <summary>
	/// For debugging congestion
	/// </summary>
	internal bool AlwaysExpandSuperLinks
	{
		get
		{
			// The getter reads the value back from the engine, so the cached field reflects the
			// native state.
			RoutingInterop.RoutingStrategyGetAlwaysExpandSuperLinks(UnmanagedStrategy, out m_alwaysExpandSuperLinks);
			return m_alwaysExpandSuperLinks;
		}
		set
		{
			m_alwaysExpandSuperLinks = value;
			RoutingInterop.RoutingStrategySetAlwaysExpandSuperLinks(UnmanagedStrategy, m_alwaysExpandSuperLinks);
		}
	}

	bool m_alwaysExpandSuperLinks;

	bool _discardBadAPs;
	[Serialize(StartAtVersion = "4.26.0.0"), OptionalMember]
	public bool DiscardBadAPs
	{
		get
		{
			// The value is read back from the native strategy on every get.
			RoutingInterop.RoutingStrategyGetDiscardBadAPs(UnmanagedStrategy, out _discardBadAPs);
			return _discardBadAPs;
		}
		set
		{
			_discardBadAPs = value;
			RoutingInterop.RoutingStrategySetDiscardBadAPs(UnmanagedStrategy, _discardBadAPs);
		}
	}

	/// <summary>
	/// Average speed that's used in higher level algorithms to project distance as survival approaches a skim limit.
	/// </summary>
	internal double AstarSpeedMetresPerSecond
	{
		get
		{
			// The value is read back from the native strategy on every get.
			m_AstarSpeedMetresPerSecond = RoutingInterop.RoutingStrategyGetAstarSpeedMetersPerSecond(UnmanagedStrategy);
			return m_AstarSpeedMetresPerSecond;
		}
		set
		{
			m_AstarSpeedMetresPerSecond = value;
			RoutingInterop.RoutingStrategySetAstarSpeedMetersPerSecond(UnmanagedStrategy, m_AstarSpeedMetresPerSecond);
		}
	}

	double m_AstarSpeedMetresPerSecond;

	/// <summary>
	/// Indicates whether a route's cost calculation includes a speed based on the straight-line
	/// between it's and the route's destination. If so, the route's cost is always a worse
	/// estimate of its actual travelling time. Setting this to false will cause root to use
	/// prior behaviour in it's cost calculations.
	/// </summary>
	internal bool EnableHeuristic
	{
		get
		{
			// The value is read back from the native strategy on every get.
			RoutingInterop.RoutingStrategyGetEnableHeuristic(UnmanagedStrategy, out enableHeuristic);
			return enableHeuristic;
		}
		set
		{
			enableHeuristic = value;
			RoutingInterop.RoutingStrategySetEnableHeuristic(UnmanagedStrategy, enableHeuristic);
		}
	}

	bool enableHeuristic;

	/// <summary>
	/// Control the behavior of road crossing.
	///
	/// Prevent the road from crossing from one side of a dual carriageway to the other. 
	///
	/// Road crossings are defined weither the road directions are drawn close to each other, or are archived as crossings in a GeoPlace Network Definition file.
	///
	/// If a NetworkMap has been generated with throughstreet open to traffic dead end lanes will not be modelled. This property will have no effect.
	/// </summary>
	[Serialize, OptionalMember]
	public RoadCrossingBehavior RoadCrossingBehavior
	{
		get
		{
			return m_roadCrossingBehavior;
		}
		set
		{
			m_roadCrossingBehavior = value;
			RoutingInterop.RoutingStrategyForbidRoadCrossing(UnmanagedStrategy, (int)m_roadCrossingBehavior);
		}
	}

	[Serialize(StartAtVersion = "4.17.0.0"), OptionalMember]
	public bool UseFerries
	{
		get
		{
			return _useFerries;
		}
		set
		{
			_useFerries = value;
			RoutingInterop.RoutingStrategySetUseFerries(UnmanagedStrategy, _useFerries);
		}
	}

	/// <summary>
	/// Allow the routing engine to NOT use toll roads, if another option is available
	/// </summary>
	[Serialize, OptionalMember]
	public bool UseTollRoads
	{
		get
		{
			return m_useTollRoads;
		}
		set
		{
			m_useTollRoads = value;
			RoutingInterop.RoutingStrategySetTollRoads(UnmanagedStrategy, m_useTollRoads ? 1 : 0);
		}
	}

	internal RouteCustomEvalInt customInt = null;

	RouteCustomCostFunc m_customSimple = null;

	/// <summary>
	/// An advanced callback function that allows custom calculations to be executed to determine
	/// the cost of travelling between two points in a route.
	/// </summary>
	public RouteCustomCostFunc CustomCostFunction
	{
		get
		{
			return m_customSimple;
		}
		set
		{
			if (value != null)
			{
				if (customInt == null)
				{
					customInt = CallSimpleCustom;
				}
				// customInt is kept in a field so the delegate handed to the native engine stays
				// reachable and is not collected while the engine can still call it. It is created
				// once and reused on later sets.
				RoutingInterop.RoutingSetStrategyCustomFunc(UnmanagedStrategy, customInt, IntPtr.Zero);
			}
			else
			{
				RoutingInterop.RoutingSetStrategyCustomFunc(UnmanagedStrategy, null, IntPtr.Zero);
			}
			// The managed callback is stored only after the native side is updated.
			// CallSimpleCustom forwards each native call to m_customSimple, building a
			// CustomRoutingInfo from the raw link arguments.
			m_customSimple = value;
		}
	}

	/// <summary>
	/// An advanced callback function that is called by the Routing engine once for ever link during the routing algorithm.
	/// </summary>>
	/// <remarks>The callback function runs in single thread, and has to be implemented with speed as the primary objective.
	///          A passed delegate will run at not more than 1/4 of the native implementation. Be prepared to cache frequent data.</remarks>
	public KeyAccessPredicate KeyAccessPredicate
	{
		get { return _keyAccessPredicate; }
		set
		{
			_keyAccessPredicate = value;
			// The native side always gets the wrapper, even when value is null. In that case
			// InvokeKeyAccessDelegate returns 0 for every link.
			RoutingInterop.RoutingSetStrategyKeyAccessPredicate(UnmanagedStrategy, m_keyAccessPredicateInt);
		}
	}

	private readonly KeyAccessPredicateInt m_keyAccessPredicateInt;

	KeyAccessPredicate _keyAccessPredicate;

	private int InvokeKeyAccessDelegate(LatLon constraintStart, LatLon constraintEnd, ulong linkId, ulong time, TimeZone timezone)
	{
		// Returns 1 only when a predicate is set and accepts the link. Native time is converted
		// with NativeRouting.ConvertRoutingTime before the predicate sees it.
		if (KeyAccessPredicate == null ||
				!KeyAccessPredicate(constraintStart, constraintEnd, linkId,
														NativeRouting.ConvertRoutingTime(time), timezone))
			return 0;
		return 1;
	}

	protected uint _uTurnPenaltySeconds;

	protected uint crossingTurnPenaltySeconds;

	internal uint InternalUTurnPenaltyCentiseconds
	{
		get
		{
			// Penalties are held in whole seconds. Setting 250 centiseconds stores 2 seconds, and
			// reading it back gives 200, so sub-second parts are lost.
			return _uTurnPenaltySeconds * RoutingCostSecondsMultiplier;
		}
		set
		{
			_uTurnPenaltySeconds = value / RoutingCostSecondsMultiplier;
		}
	}

	internal uint InternalCrossingTurnPenaltyCentiseconds
	{
		get
		{
			return crossingTurnPenaltySeconds * RoutingCostSecondsMultiplier;
		}
		set
		{
			// Integer division truncates in the same way as the U-turn penalty.
			crossingTurnPenaltySeconds = value / RoutingCostSecondsMultiplier;
		}
	}

	/// <summary>
	/// Select which traffic data to be applied to the routing process.
	/// 
	/// A default routing engine sees no traffic. Traffic acts as a roadspeed override.
	/// (Setting this value to "null" completely removes the traffic.)
	///
	/// </summary>
	[Serialize, OptionalMember]
	internal TrafficRouting Traffic
	{
		get
		{
			return m_traffic;
		}
		set
		{
			m_traffic = value;
			// Setting a non-null value installs its link speed override, and setting null removes
			// it.
			if (m_traffic != null)
				TrafficInterop.TrafficSetLinkSpeedOverride(m_traffic.Traffic.native, this.UnmanagedStrategy);
			else
				TrafficInterop.TrafficRemoveLinkSpeedOverride(this.UnmanagedStrategy);
		}
	}

	TrafficRouting m_traffic;
	protected bool freeTrafficSignalCrossing = true;

	internal bool CrossAtTrafficSignalsUnpenalized
	{
		get { return freeTrafficSignalCrossing; }
	}

	/// <summary>
	/// Create a routing strategy from an xml node
	/// </summary>
	/// <param name="node"></param>
	/// <returns></returns>
	public static RoutingStrategy FromXml(XmlNode node)
	{
		return StrategyEncodingXml.DecodeStrategy(node);
	}

	/// <summary>
	/// Encode the strategy to xml
	/// </summary>
	/// <param name="parent"></param>
	public void ToXml(XmlElement parent)
	{
		StrategyEncodingXml.EncodeStrategy(this, parent);
	}

	/// <summary>
	/// Generate a hash for this RoutingStrategy object.  Note that this is independent of the RepositoryScope since it is a 
	/// higher level object.
	/// 
	/// This is an expensive operation and not suitable for inclusion in tight inner loops.
	/// </summary>
	/// <returns>32-bit signed integer hash</returns>
	public override int GetHashCode()
	{
		// The hash is built by multiplying by 17 and adding each field. It covers only the type
		// name and these six settings, so strategies that differ in profiles, keep-outs or
		// penalties can share a hash. Most of these getters return cached fields and do not query
		// the engine.
		int result = GetType().ToString().GetHashCode();
		result *= 17;
		result += AllowUTurns.GetHashCode();
		result *= 17;
		result += RoadCrossingBehavior.GetHashCode();
		result *= 17;
		result += UseFerries.GetHashCode();
		result *= 17;
		result += UseTollRoads.GetHashCode();
		result *= 17;
		result += ObeyPreferredConstraints.GetHashCode();
		result *= 17;
		result += AllowUTurnsAtDeadend.GetHashCode();
		return result;
	}

	/// <summary>
	/// A delegate that should indicate if a place is in a keep out zone.
	/// </summary>
	/// <param name="loc"></param>
	/// <returns>Any non 0 value (int) if it is in a keep out zone.  For a bool returning the method use the keepOut property.
	/// This can also be used to specify the type of the keep out zone.
	/// </returns>
	private int KeepoutContainsKeepout(LatLon loc)
	{
		// Returns 1 for locations inside the keep-out fence and 0 otherwise.
		if (!m_keepOut.Contains(loc))
			return 0;
		return 1;
	}

	// Keepout support
	private IGeoFence m_keepOut;

	[Serialize, OptionalMember]
	public IGeoFence KeepOut
	{
		get { return m_keepOut; }
		set
		{
			m_keepOut = value;
			if (value == null)
			{
				m_keepOutDelegate = null;
			}
			else
			{
				m_keepOutDelegate = KeepoutContainsKeepout;
			}
			// Wrap the Geofence delegate in a Routing delegate
			RoutingInterop.RoutingSetKeepout(UnmanagedStrategy, m_keepOutDelegate);
		}
	}

	/// <summary>
	/// Prototype for a delegate that should indicate if a place is in a keep out zone.
	/// </summary>
	[DeclareNativeType("RouteKeepOutFunc")]
	internal delegate int KeepoutDelegate(LatLon location);

	// The keepOutDelegate has to be a member of the strategy otherwise it gets garbage collected.
	KeepoutDelegate m_keepOutDelegate = null;
}
}
