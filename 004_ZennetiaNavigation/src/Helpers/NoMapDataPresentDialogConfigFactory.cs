/*
 * Builds the localized confirm dialog that explains which map data is missing. Callers set the
 * three flags before calling Create. The message depends on the flags: no map data at all, no data
 * for both locations, or no data for exactly one of them. Create throws InvalidOperationException
 * when map data exists for both locations.
 */
using System;
using Acr.UserDialogs;
using Zennetia.Navigation.Locale;

namespace Zennetia.Navigation.Helpers
{
    public class NoMapDataPresentDialogConfigFactory
    {
	    private readonly ITranslator _translator;
		public bool HasAnyMapData { get; set; }
		public bool HasCurrentLocationData { get; set; }
		public bool HasDestinationData { get; set; }

		public NoMapDataPresentDialogConfigFactory(ITranslator translator)
	    {
		    _translator = translator;
	    }

		public ConfirmConfig Create()
	    {
		    string title = _translator.Translate("map/error/warning");
			string okText = _translator.Translate("map/error/ok_text");
			string cancelText = _translator.Translate("/buttons/cancel");
		    string message = CalculateMessage();
		    return new ConfirmConfig
		    {
			    Title = title,
			    Message = message,
				OkText = okText,
				CancelText = cancelText
		    };
	    }

	    private string CalculateMessage()
	    {
		    string message = "";
		    // Having no map data at all outranks the per-location flags, whatever their values.
		    if (!HasAnyMapData)
		    {
			    message = _translator.Translate("map/error/no_map");
		    }
		    else if (!HasCurrentLocationData && !HasDestinationData)
		    {
			    string currentLocation = _translator.Translate("phrase/current_location");
			    string destination = _translator.Translate("word/destination");
			    // The translated format receives the current-location phrase as {0} and the
			    // destination word as {1}.
			    message = string.Format(_translator.Translate("map/error/has_wrong_data_for_both"), currentLocation, destination);
		    }
		    else if (!HasCurrentLocationData ^ !HasDestinationData)
		    {
			    string missingMapDataKey = HasCurrentLocationData ? "word/destination" : "phrase/current_location";
			    string missingMapData = _translator.Translate(missingMapDataKey);
			    message = string.Format(_translator.Translate("map/error/has_map"), missingMapData);
		    }
		    else
		    {
			    throw new InvalidOperationException("It is invalid to use this dialog if map data is present.");
		    }

		    return message;
	    }
    }
}
