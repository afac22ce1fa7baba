using System;
using System.Collections.Generic;
using Zennetia.Navigation.Hos;

namespace Zennetia.Navigation.Belbemex
{
    /// <summary>
    /// The Belbemex HOS service's answer to "cmd=hosstatus", read from its "key=value;..." form:
    /// status (an EnumHosStatus name without its HosStatus prefix: Driving, OnDutyNotDriving,
    /// OffDuty, SleeperBerth, OffDutyWellSite), timetoviolation and consecutivetimeoff (hh:mm).
    /// No answer, or one without a known status, is not available.
    /// </summary>
    public class BelbemexHOSData : HosData
    {
        public BelbemexHOSData(string response)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (response ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var split = pair.IndexOf('=');
                if (split > 0) values[pair.Substring(0, split).Trim()] = pair.Substring(split + 1).Trim();
            }
            if (values.TryGetValue("status", out var status) && Enum.TryParse("HosStatus" + status, true, out EnumHosStatus parsed))
                Status = parsed;
            TimeToViolation = values.TryGetValue("timetoviolation", out var toViolation) ? toViolation : string.Empty;
            ConsectiveTimeOff = values.TryGetValue("consecutivetimeoff", out var timeOff) ? timeOff : string.Empty;
        }

        public bool IsOnDuty => Status == EnumHosStatus.HosStatusDriving || Status == EnumHosStatus.HosStatusOnDutyNotDriving;

        public bool IsOffDuty => IsAvailable && !IsOnDuty;

        public string TimeToViolation { get; }

        public string ConsectiveTimeOff { get; }
    }
}
