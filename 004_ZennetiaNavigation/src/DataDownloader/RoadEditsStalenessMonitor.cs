/*
 * Watches the installed road edits bundle on a schedule. Start registers the monitor on the event
 * bus and queues CheckRoadEditsStaleness to fire after ten minutes, then every day. Each check
 * parses the manifest version as a timestamp and warns when it is older than StalenessThreshold.
 * When the bundle is not fully installed and the version is at least two hours old, it also warns,
 * but only once per version. Clock and LogException can be replaced, so the checks can run against
 * a fixed time and a captured log.
 */
using System;
using System.Globalization;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.DataDownloader;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;
using static Zennetia.Navigation.Logging.Logger;

namespace Zennetia.Navigation.DataDownloader
{
  public class RoadEditsStalenessMonitor
  {
	/// <summary>
	/// Each check calls this several times, so a replacement should return a consistent value
	/// within one run.
	/// </summary>
	public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

	public Action<Exception> LogException { get; set; } = (e) => Zennetia.Navigation.Logging.Logger.LogException(e, LogSeverity.Warning);

	public static readonly TimeSpan StalenessThreshold = TimeSpan.FromDays(1);

	private const int InitialDelayMInutes = 10;
	private const int IntervalDay = 1;
	private const int MinHoursElapsedBeforeReportRoadEditsNotDownloaded = 2;
	private readonly IEventBus _eventBus;
	private readonly IDataManager _dataManager;

	/// <summary>
	/// MinValue means no not-installed report has been made yet. Afterwards it holds the manifest
	/// timestamp last reported, which keeps the daily check from repeating the same warning.
	/// </summary>
	private DateTime _timeLastVersionReported = DateTime.MinValue;

	public RoadEditsStalenessMonitor(IEventBus _eventBus, IDataManager _dataManager)
	{
	  this._eventBus = _eventBus;
	  this._dataManager = _dataManager;
	}

	public void Start()
	{
	  // Registration comes first so the handler is already known when the first scheduled event
	  // arrives.
	  _eventBus.Register(this);
	  _eventBus.ScheduleAtFixedRate(new CheckRoadEditsStaleness(), TimeSpan.FromMinutes(InitialDelayMInutes), TimeSpan.FromDays(IntervalDay));
	}

	[Handle]
	public void Handle(CheckRoadEditsStaleness evt)
	{
	  var re = _dataManager.GetBundleForType(DataManifestType.RoadEditsManifestType);
	  // The version must be exactly twelve digits in year, month, day, hour, minute order.
	  // Anything else throws FormatException out of the handler, and neither warning is logged.
	  var installedManifestDate = DateTime.ParseExact(re.Manifest.Version, "yyyyMMddHHmm", CultureInfo.InvariantCulture);

	  // The comparison is strict. A manifest 25 hours old warns because installed plus 24 hours is
	  // before now, but one exactly 24 hours old does not.
	  if (installedManifestDate.Add(StalenessThreshold) < Clock())
	  {
		LogException(new Exception($"Road edits manifest was detected to be stale. " +
								   $"Last updated: {installedManifestDate}, Now: {Clock()}"));
	  }

	  if (!re.AreAllInstalled() && _timeLastVersionReported != installedManifestDate)
	  {
		// Example: a manifest 3 hours old gives TotalHours 3, which is at least 2, so the report
		// is made. At 1.5 hours it waits for a later run.
		var timeElapsed = Clock() - installedManifestDate;

		// We give ample time for road edits to be downloaded / installed
		// into a manifest before reporting.
		if (timeElapsed.TotalHours >= MinHoursElapsedBeforeReportRoadEditsNotDownloaded)
		{
		  // Recorded before logging, so a later run with the same version skips this report even
		  // if it is still not installed.
		  _timeLastVersionReported = installedManifestDate;
		  LogException(new Exception($"Road edits version {installedManifestDate} has not been downloaded " +
									 $"and installed for the current manifest after {timeElapsed.TotalHours} has elapsed. Something must be wrong."));
		}
	  }
	}
  }
}
