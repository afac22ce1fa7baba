/*
 * Holds the hours-of-service display state for binding: the latest data object, a translated label
 * and a time string. OnHosChanged reads the incoming data, picks a label and the matching time
 * field, and compares against the stored previous data before replacing it. Because of that
 * comparison, the new data must be stored last. A palette change re-raises the data property's
 * notification so bound views re-read it.
 */
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Gis;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Belbemex;
using Zennetia.Navigation.UI.Controls;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.ViewModels
{
    public class BelbemexHosViewModel : BaseViewModel
    {
        public static string PropertyNameBelbemexHosData = "BelbemexHosData";
        public BelbemexHOSData BelbemexHosData
        {
            get
            {
                return _belbemexHosData;
            }

            set
            {
                this.SetProperty(ref _belbemexHosData, value, PropertyNameBelbemexHosData);
                OnPropertyChanged(PropertyNameBelbemexHosData);
            }
        }

        public override IColorScheme CurrentPalette
        {
            get
            {
                return base.CurrentPalette;
            }

            set
            {
                base.CurrentPalette = value;
                // Raises the data property's notification rather than a palette one, so views
                // bound to BelbemexHosData re-evaluate after a palette switch.
                OnPropertyChanged(PropertyNameBelbemexHosData);
            }
        }

        /// <summary>True while the HOS service gives no data.</summary>
        public bool IsUnavailable => !BelbemexHosData.IsAvailable;

        public static string PropertyNameLabel = "Label";
        public string Label
        {
            get
            {
                // The field starts empty, so until OnHosChanged sets a label the getter falls back
                // to the translated data-unavailable text.
                if (!string.IsNullOrEmpty(_label))
                {
                    return _label;
                }
                return _translator.Translate("hos/belbemex/data_unavailable");
            }

            set
            {
                this.SetProperty(ref _label, value, PropertyNameLabel);
                OnPropertyChanged(PropertyNameLabel);
            }
        }

        public static string PropertyNameTime = "Time";
        public string Time
        {
            get
            {
                return _time;
            }

            set
            {
                this.SetProperty(ref _time, value, PropertyNameTime);
                OnPropertyChanged(PropertyNameTime);
            }
        }

        private readonly ITranslator _translator;
        /// <summary>
        /// Starts non-null so IsUnavailable and the comparisons in OnHosChanged can read it before
        /// the first update.
        /// </summary>
        private BelbemexHOSData _belbemexHosData = new BelbemexHOSData("");
        private string _label = string.Empty;
        private string _time = string.Empty;

        public BelbemexHosViewModel(ITranslator translator)
        {
            _translator = translator;
        }

        public void OnHosChanged(BelbemexHOSData newBelbemexHosData)
        {
            if (newBelbemexHosData.IsAvailable)
            {
                if (newBelbemexHosData.IsOnDuty)
                {
                    // BelbemexHosData still holds the previous data at this point. The label is
                    // rebuilt only when the state changes into on duty, while the time is always
                    // updated.
                    Label = (BelbemexHosData.IsAvailable && BelbemexHosData.IsOnDuty) ? Label : _translator.Translate("hos/belbemex/on_duty") + " " + _translator.Translate("hos/belbemex/time_to_violation");
                    Time = newBelbemexHosData.TimeToViolation;
                }
                else
                {
                    // The off-duty branch mirrors the on-duty one. For example, if the previous
                    // data was on duty and the new data is off duty, the label is rebuilt as the
                    // off-duty plus time-off text and the time becomes ConsectiveTimeOff. A second
                    // off-duty update keeps that label.
                    Label = (BelbemexHosData.IsAvailable && BelbemexHosData.IsOffDuty) ? Label : _translator.Translate("hos/belbemex/off_duty") + " " + _translator.Translate("hos/belbemex/time_off");
                    Time = newBelbemexHosData.ConsectiveTimeOff;
                }
            }
            else
            {
                // When the data becomes unavailable, the label is always reset and the time
                // cleared, whatever the previous state was.
                Label = _translator.Translate("hos/belbemex/data_unavailable");
                Time = string.Empty;
            }

            // Stored only after the label choice above, because those conditions must see the
            // previous data.
            BelbemexHosData = newBelbemexHosData;
        }
    }
}
