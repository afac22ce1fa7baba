/*
 * Drives the page where a feedback's marked location is moved on the map and then sent, deleted or
 * cancelled. Each pan reported by the map delegate moves the marked location at once and clears
 * the address, then a background task reverse-geocodes the point and refreshes the text on the
 * main thread. Only one geocode runs at a time; pans arriving meanwhile overwrite one pending
 * location, replayed when the task ends, and a result is kept only if the marker still sits where
 * it was computed. Send, delete and cancel each detach from the pan event, fill in EditResult and
 * pop the page.
 */
using Zennetia.Navigation.Annotations;

using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;

using Zennetia.GeoBase;
using LanguageExt;
using System;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Guidance;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Xamarin.Forms;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.Navigation.ViewModels.Feedback
{
    public class EditFeedbackPageViewModel : BaseViewModel
    {
        [NotNull]
        private FeedbackGeocoder _geoCoder;

        /// <summary>
        /// Snapshot taken in the Feedback setter; CancelEdit writes these values back.
        /// </summary>
        private LatLon _originalMarkedLocation;
        private string _originalGeocodedLocation;

        private readonly FeedbackPersistence _persistence;

        private InteractiveMapDelegate _mapDelegate;

        private EditFeedbackResultViewModel _editResult;

        private FormattedString _formattedAddress;

        private LatLon _feedbackLocation;

        private FeedbackModel _feedback;

        private bool _wasSent;

        private Command _sendFeedbackCommand;

        private Command _deleteFeedbackCommand;

        private Command _cancelEditCommand;

        /// <summary>
        /// Most recent pan received while a geocode was running; only the latest survives, earlier
        /// ones are overwritten.
        /// </summary>
        private Option<LatLon> _nextLocation;
        /// <summary>
        /// True while a background geocode task is in flight; read and written under _locationLock.
        /// </summary>
        private bool _isProcessingPan = false;
        /// <summary>
        /// True only while a pending pan is replayed, so the duplicate check in OnPanToLocation
        /// does not drop it even though the marked location already equals it.
        /// </summary>
        private bool _replayingPan = false;

        /// <summary>
        /// Guards the feedback's MarkedLocation and GeocodedLocation together with the pan state
        /// fields; separate from _mapDelegate.Lock, which guards event subscription.
        /// </summary>
        private object _locationLock = new object();

        public EditFeedbackPageViewModel(FeedbackPersistence persistence, InteractiveMapDelegate mapDelegate, IReverseGeoCoder reverseGeocoder)
        {
            _sendFeedbackCommand = new Xamarin.Forms.Command(SendFeedback);
            _cancelEditCommand = new Xamarin.Forms.Command(CancelEdit);
            _deleteFeedbackCommand = new Xamarin.Forms.Command(DeleteFeedback);
            _persistence = persistence;

            _mapDelegate = mapDelegate;

            // Subscribes under the delegate's lock, the same lock every unsubscribe in this class
            // takes.
            lock (_mapDelegate.Lock)
            {
                _mapDelegate.OnPanToLocation += OnPanToLocation;
            }

            _geoCoder = new FeedbackGeocoder(reverseGeocoder);
        }

        /// <summary>
        /// Example of coalescing: pans to A, B and C in quick succession. A moves the marker and
        /// starts a geocode; B and C each move the marker and set _nextLocation, which ends as C.
        /// When A's task finishes its result is discarded because the marker is at C, then C is
        /// replayed and geocoded; B is never geocoded.
        /// </summary>
        private void OnPanToLocation(LatLon location)
        {
            if (!_replayingPan && Feedback.MarkedLocation.Lat == location.Lat && Feedback.MarkedLocation.Lon == location.Lon)
            {
                // Panning by one pixel and releasing can cause two "pan to" actions with marginally different
                // locations, so filter out any that are already the case.
                
                return;
            }

            // (1) Generate the raw coordinates
            lock (_locationLock)
            {
                // Done synchronously so the marker moves and the address clears before any
                // geocoding starts.
                AdjustFeedbackMarkedLocation(location, Feedback);
            }
            HandleFeedbackChanged(Feedback);

            lock (_locationLock)
            {
                // A geocode is already running: remember only this location and let that task
                // replay it when it finishes.
                if (_isProcessingPan)
                {
                    _nextLocation = location;
                }
                else
                {
                    _isProcessingPan = true;
                    // Reverse geocoding runs off the calling thread; the UI refresh it triggers is
                    // sent back through Device.BeginInvokeOnMainThread.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // (2) Get the new address
                            AdjustFeedbackGeocodedLocation(location, Feedback);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                HandleFeedbackChanged(Feedback);
                            });
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged and swallowed so the finally block still clears
                            // the busy flag and replays any pending pan.
                            Logger.Log($"Error while adjusting marked feedback location: {ex}");
                        }
                        finally
                        {
                            // The replay runs while this thread holds _locationLock; Monitor locks
                            // are reentrant, so the nested locks in OnPanToLocation succeed here,
                            // and a new task starts because the busy flag was just cleared.
                            lock (_locationLock)
                            {
                                _isProcessingPan = false;

                                _nextLocation.IfSome((loc) =>
                                {
                                    // Cleared before replaying so the replayed call does not find
                                    // its own location still pending.
                                    _nextLocation = Option<LatLon>.None;
                                    _replayingPan = true;
                                    try
                                    {
                                        OnPanToLocation(loc);
                                    }
                                    finally
                                    {
                                        // Reset in finally so an exception during the replay
                                        // cannot leave the duplicate filter switched off.
                                        _replayingPan = false;
                                    }
                                });
                            }
                        }
                    });
                }
            }
        }


        /*
         * P R O P E R T I E S
         */

        #region Properties

        /// <summary>
        ///     The result of editing, read by the page that opened this one.
        /// </summary>
        public EditFeedbackResultViewModel EditResult
        {
            get { return _editResult; }
            set { SetProperty(ref _editResult, value); }
        }

        /// <summary>
        ///     The address and date of the feedback, formatted for display.
        /// </summary>
        public FormattedString FormattedAddress
        {
            get { return _formattedAddress; }
            private set { SetProperty(ref _formattedAddress, value); }
        }

        /// <summary>
        ///     The marked location of the feedback.
        /// </summary>
        public LatLon FeedbackLocation
        {
            get { return _feedbackLocation; }
            private set { SetProperty(ref _feedbackLocation, value); }
        }

        /// <summary>
        ///     The feedback being edited. Its original location is kept so that editing can be cancelled.
        /// </summary>
        public FeedbackModel Feedback
        {
            get { return _feedback; }
            set
            {
                // value must not be null, since its members are read before SetProperty runs; the
                // snapshot is retaken on every assignment, so cancel restores the most recently
                // assigned feedback.
                _originalMarkedLocation = value.MarkedLocation;
                _originalGeocodedLocation = value.GeocodedLocation;
                // HandleFeedbackChanged is passed as the callback so FormattedAddress and
                // FeedbackLocation are rebuilt for the new feedback.
                SetProperty(ref _feedback, value, nameof(Feedback), () => HandleFeedbackChanged(Feedback));
            }
        }

        /// <summary>
        ///     A flag to indicate if this feedback has been sent.
        /// </summary>
        public bool WasSent
        {
            get { return _wasSent; }
            set { SetProperty(ref _wasSent, value); }
        }

      #endregion

        #region Commands

        /// <summary>
        ///     Binding property for the send feedback command
        /// </summary>
        [NotNull]
        public Command SendFeedbackCommand
        {
            get { return _sendFeedbackCommand; }
            set { SetProperty(ref _sendFeedbackCommand, value); }
        }

        /// <summary>
        ///     Binding property for the delete feedback command
        /// </summary>
        [NotNull]
        public Command DeleteFeedbackCommand
        {
            get { return _deleteFeedbackCommand; }
            set { SetProperty(ref _deleteFeedbackCommand, value); }
        }

        /// <summary>
        ///     Binding property for the cancel edit command
        /// </summary>
        [NotNull]
        public Command CancelEditCommand
        {
            get { return _cancelEditCommand; }
            set { SetProperty(ref _cancelEditCommand, value); }
        }

        #endregion
        #region command handlers

        /// <summary>
        ///     Finish editing the marked location and send the feedback.
        /// </summary>
        protected virtual void SendFeedback()
        {
            // Guards against a second send; nothing in this class clears the flag again.
            if (!WasSent)
            {
                WasSent = true;
                lock (_mapDelegate.Lock)
                {
                    // Detached first so no further pan can move the location while the feedback is
                    // saved and handed back.
                    _mapDelegate.OnPanToLocation -= OnPanToLocation;
                }

                SaveFeedback();
                // EditResult must already be assigned; a null EditResult throws here after the
                // feedback has been saved.
                EditResult.EditedFeedback = Feedback;
                // "send", "delete" and "cancel" match the constants declared on
                // EditFeedbackResultViewModel.
                EditResult.Result = "send";

                App.PopPage();
            }
            else
            {
                Logger.Log("This marked location feedback has been sent, do not resend");
            }
        }

        /// <summary>
        ///     Finish editing the marked location and delete the marked location feedback.
        /// </summary>
        protected virtual void DeleteFeedback()
        {
            // Unlike send, delete has no WasSent guard; it still saves the feedback before
            // reporting "delete".
            lock (_mapDelegate.Lock)
            {
                _mapDelegate.OnPanToLocation -= OnPanToLocation;
            }
            SaveFeedback();
            EditResult.EditedFeedback = Feedback;
            EditResult.Result = "delete";

            App.PopPage();
        }


        /// <summary>
        ///     Save the feedback to the database
        /// </summary>
        protected virtual void SaveFeedback()
        {
            try{
                // A failed save is logged as a warning and swallowed, so send and delete still
                // record their result and pop the page.
                _persistence.Save(Feedback);
            }catch(Exception ex)
            {
                Logger.LogException(ex, LogSeverity.Warning, "Attempting to save feedback after editing.");
            }           
        }

        /// <summary>
        ///     Cancel editing feedback.
        /// </summary>
        protected virtual void CancelEdit(object value)
        {
            EditResult.Result = "cancel";
            lock (_mapDelegate.Lock)
            {
                _mapDelegate.OnPanToLocation -= OnPanToLocation;
            }
            // The pending pan is dropped and the original values restored under _locationLock; a
            // geocode still running then finds the marker moved and discards its result, unless
            // the original point equals the one being geocoded.
            lock (_locationLock)
            {
                _nextLocation = Option<LatLon>.None;
                Feedback.MarkedLocation = _originalMarkedLocation;
                Feedback.GeocodedLocation = _originalGeocodedLocation;
            }
           
            App.PopPage();
        }

        #endregion

        /// <summary>
        ///     Formats the feedback's address and date and updates the UI with the new text.
        /// </summary>
        private void HandleFeedbackChanged(FeedbackModel feedback)
        {
            if (feedback != null)
            {
                try
                {                    
                    // FeedbackLocation and the date come from the Feedback property rather than
                    // the parameter; every caller in this class passes Feedback.
                    FeedbackLocation = Feedback.MarkedLocation; // just for bindings
                    var feedbackText = new FormattedString();
                    // Any non-null GeocodedLocation, including the empty string left after a pan,
                    // goes through FormatAddress; only null shows the translated no-address line
                    // directly.
                    if (feedback.GeocodedLocation != null)
                        FormatAddress(feedback.GeocodedLocation, ref feedbackText);
                    else
                        feedbackText.Spans.Add(new Span()
                        {
                            Text = Platform.Translate("feedback/edit/no_address") + Environment.NewLine
                        });

                    // ToLongDateString follows the current culture's long date pattern.
                    var dateText = new Span() { Text = Feedback.LocalTimeCollected.ToLongDateString() };
                    feedbackText.Spans.Add(dateText);
                    FormattedAddress = feedbackText;
                }
                catch (Exception ex)
                {
                    // Any failure while building the text is logged as Critical and leaves
                    // FormattedAddress null instead of propagating.
                    Logger.LogException(ex, LogSeverity.Critical, "reverse geocoding " + feedback.MarkedLocation.ToString());
                    FormattedAddress = null;
                }
            }
            else
            {
                FormattedAddress = null;
            }
        }

        /// <summary>
        /// Appends two spans for a parsed address: a bold, heading-size short form, then the city
        /// line. Input that FromJson rejects with an exception gets the translated no-address line
        /// and nothing else.
        /// </summary>
        private void FormatAddress(string addressJson, ref FormattedString displayString)
        {
            Zennetia.Navigation.Feedback.FormattedAddress address = null;
            try
            {
                address = Zennetia.Navigation.Feedback.FormattedAddress.FromJson(addressJson);
            }
            catch (Exception)
            {
                displayString.Spans.Add(new Span() { Text = Platform.Translate("feedback/edit/no_address") + Environment.NewLine });
                return;
            }
            var shortLineForm = address.GetShortLineForm();

            var city = address.AddressData.City;

            var state = address.AddressData.State;
            var cityText = city;
            // The state is added only when non-null: city "Springfield" with state "IL" gives
            // "Springfield, IL"; with no state the line is just "Springfield".
            if (state != null)
                cityText = $"{city}, {state}";

            var firstLine = new Span
            {
                Text = shortLineForm + Environment.NewLine,
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Span),
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading)
            };
            var secondLine = new Span { Text = cityText + Environment.NewLine };

            displayString.Spans.Add(firstLine);
            displayString.Spans.Add(secondLine);
        }

        /// <summary>
        /// Called under _locationLock; the cleared address is what the geocode task later fills in.
        /// </summary>
        private void AdjustFeedbackMarkedLocation(LatLon location, FeedbackModel feedback)
        {
            feedback.MarkedLocation = location;
            feedback.GeocodedLocation = string.Empty; // Clear the geocoded location if we have pan-ed.
        }

        private void AdjustFeedbackGeocodedLocation(LatLon location, FeedbackModel feedback)
        {
            // The reverse-geocode call runs outside _locationLock so pans can keep moving the
            // marker while it is in progress.
            var geocodedLocationResult = _geoCoder.ReverseGeocode(location);
            lock (_locationLock)
            {
                // Written only if geocoding returned a result and the marker has not moved since;
                // a stale result for an earlier pan is dropped, and FormatAddress later parses
                // this JSON.
                if (geocodedLocationResult != null && feedback.MarkedLocation.Lat == location.Lat && feedback.MarkedLocation.Lon == location.Lon)
                {
                    feedback.GeocodedLocation = JSONFormatter.Serialize(geocodedLocationResult.FoundAddress);
                }
            }
        }
    }
}
