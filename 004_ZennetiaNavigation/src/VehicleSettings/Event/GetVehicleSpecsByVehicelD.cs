/*
 * Request that the comms layer sends to the TDE server as a GET on v2/vehicles/{vehicleId} with
 * the parameter settings=true. The response is expected to be a JSON array of
 * GetServerVehicleSettingsReply. The first element becomes the result, with its Request set back
 * to this instance.
 */
using System;
using Newtonsoft.Json;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Comms.Event;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.VehicleSettings.Event
{
  public class GetVehicleSpecsByVehicelD : Comms.Event.ISendToServer, ICommsData, EventBusRequest
  {
	public readonly string VehicleId;
	public Comms.Event.Envelope Envelope { get; }
	public Guid RequestId { get; } = Guid.NewGuid();

	public GetVehicleSpecsByVehicelD(string vehicleId)
	{
	  VehicleId = vehicleId;
	  // Built once in the constructor, so the envelope always reflects the vehicle ID given at
	  // creation.
	  Envelope = Envelope
		.Builder(ServerName.TDE)
		.RequestMethod(RequestMethod.Get)
		.ResourcePath($"v2/vehicles/{vehicleId}")
		.Parameter("settings", "true")
		.Build();
	}

	/// <summary>
	/// A GET carries no body.
	/// </summary>
	public string Serialize() => string.Empty;

	public object DeserializeResponse(string json)
	{
	  Logger.Log($"Vehicle Info {json}");
	  var reply = JsonConvert.DeserializeObject<System.Collections.Generic.List<GetServerVehicleSettingsReply>>(json);
	  // An empty array throws; with several vehicles, only the first is used.
	  if (reply.Count <= 0)
		throw new Exception("[GetServerVehicleSettings] Could not find vehicle for ID.");

	  var vehicleInfo = reply[0];
	  // Links the reply to this request so event bus listeners can pair them.
	  vehicleInfo.Request = this;
	  return vehicleInfo;
	}
  }
}
