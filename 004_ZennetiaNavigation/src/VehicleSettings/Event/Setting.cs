/*
 * One server setting entry, all strings; GetServerVehicleSettingsReply matches Category and Name,
 * then parses Value and Unit.
 */
using System;


namespace Zennetia.Navigation.VehicleSettings.Event
{
  #region Vehicle Settings
  public class Setting
  {
    public String Category { get; set; }
    public String Name { get; set; }
    public String Value { get; set; }
    public String Unit { get; set; }
  }
  #endregion
}
