/*
 * Reads the summary of mobile-network traffic for a time window from Android's NetworkStatsManager
 * and writes it to the log. PrintDataUsage runs the query and the formatting together, and any
 * exception is logged as a warning rather than thrown. The manager is fetched once from the
 * application context at construction. Callers can check IsApiVersionSupported first, since that
 * service needs API level 23 (Marshmallow).
 */
using System;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.util;
using Android.Net;
using Android.App.Usage;
using Android.OS;
using Android.App;
using Android.Content;

namespace Zennetia.Navigation.Stats.DataUsage
{
    public class AndroidDataUsageReporter : IDataUsageReporter
    {
        private readonly NetworkStatsManager _networkStatsManager;

        private readonly string _subscriberId;

        public AndroidDataUsageReporter ()
        {
            _networkStatsManager = (NetworkStatsManager)Application.Context.GetSystemService(Context.NetworkStatsService);
            // Passed unchanged to every query as the subscriber id.
            _subscriberId = null;
        }

        /// <summary>
        /// NetworkStatsManager was added in Android M, so on older versions the query cannot be
        /// used.
        /// </summary>
        public bool IsApiVersionSupported() => Build.VERSION.SdkInt >= BuildVersionCodes.M;

        /// <summary>
        /// Start and stop are epoch times in milliseconds, matching the bucket timestamps that are
        /// converted back with FromUnixTimeMilliseconds.
        /// </summary>
        public void PrintDataUsage (long startTimeinUTC, long stopTimeinUTC)
        {
            try
            {
                var bucket = QuerySummaryForUser(startTimeinUTC, stopTimeinUTC);

                PrettPrintToLogFromNetworkStatsBucket(bucket); 
            }
            catch (Exception ex)
            {
                Logger.LogException(LogType.Generic, ex, LogSeverity.Warning, "Error reading data usage");
            }            
        }

        /// <summary>
        /// The defaults span every recorded moment, so a call without arguments returns the whole
        /// available history for mobile traffic.
        /// </summary>
        public NetworkStats.Bucket QuerySummaryForUser(long startTime = long.MinValue, long endTime = long.MaxValue)
        {
            Logger.Log("QuerySummaryForUser");

            return _networkStatsManager.QuerySummaryForUser(ConnectivityType.Mobile, _subscriberId, startTime, endTime);
        }

        private void PrettPrintToLogFromNetworkStatsBucket(NetworkStats.Bucket networkStatsBucket)
        {
            // A null bucket is reported with its own log line instead of being formatted.
            if (networkStatsBucket != null)
            {
                // The "Type" label prints the bucket's Uid. Kilobyte figures use two decimals, and
                // the total is received plus transmitted bytes converted together.
                Logger.Log($"Data usage captured for route : StartTimeStampInUtc: {DateTimeOffset.FromUnixTimeMilliseconds(networkStatsBucket.StartTimeStamp).DateTime}, " +
                    $"EndTimeStampInUtc: {DateTimeOffset.FromUnixTimeMilliseconds(networkStatsBucket.EndTimeStamp).DateTime}, Type: {networkStatsBucket.Uid}, Metered: {networkStatsBucket.Metered}, " +
                    $"Roaming: {networkStatsBucket.Roaming}, DefaultNetworkStatus: {networkStatsBucket.DefaultNetworkStatus}," +
                    $"\n RxBytes: {networkStatsBucket.RxBytes}, RxPackets: {networkStatsBucket.RxPackets}," +
                    $"TxBytes: {networkStatsBucket.TxBytes}, TxPackets: {networkStatsBucket.TxPackets}" +
                    $",\n DataReceived:  {CommonUtil.ConvertBytesToKilobytes(networkStatsBucket.RxBytes):0.00} KB, DataTransmitted:  {CommonUtil.ConvertBytesToKilobytes(networkStatsBucket.TxBytes):0.00} KB" +
                    $",\n TotalDataUsage:  {CommonUtil.ConvertBytesToKilobytes(networkStatsBucket.RxBytes + networkStatsBucket.TxBytes):0.00} KB"
                    );
            }
            else
            {
                Logger.Log("NetworkStats.Bucket is null");
            }
        }
    }
}
