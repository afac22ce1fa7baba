/*
 * Overlays the map with the compass, follow-vehicle, tilt/zoom stack and settings buttons, and
 * passes their taps to the InteractiveMapDelegate. The delegate's rotation, tilt, zoom and follow
 * events flow back in and update the buttons. Those updates run through the IInvoker. A background
 * thread started in the constructor hides the tilt/zoom stack after more than 10 seconds without a
 * touch, while auto-hide is enabled and the follow button is hidden. The settings button toggles a
 * cached MapControlBoxView whose events are re-raised as this class's events, and Dispose ends the
 * background loop.
 */
using System;
using System.Threading;
using Zennetia.GeoBase;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Colors.Palettes;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Helpers.Extensions;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Manager;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;
using Zennetia.Navigation.Extensions;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    ///     Compass, follow vehicle, tilt, zoom and map settings overlay widgets for the map. The layout
    ///     itself is transparent to touches, its children are not.
    /// </summary>
    public class MapWidgets : AbsoluteLayout, IDisposable
    {
        /// <summary>
        /// Shown only while the map is not following the vehicle, a vehicle location exists and it
        /// is not force-hidden; phone landscape puts it in the left stack, otherwise at the top of
        /// the right stack.
        /// </summary>
        private BadgeButton _followVehicle;

        /// <summary>
        /// Vertical stack of tilt, zoom-in and zoom-out buttons; its visibility drives auto-hide,
        /// IsZoomToolVisible and the settings button margin.
        /// </summary>
        private ButtonStack _mapControls;

        private BadgeButton _compass;
        private BadgeButton _perspective;
        private BadgeButton _zoomIn;
        private BadgeButton _zoomOut;
        /// <summary>
        /// Starts true to match the TiltPerspective glyph _perspective is created with; SetTilt
        /// flips it only when the tilt crosses MidTilt.
        /// </summary>
        private bool _isTilted = true;
        private BadgeButton _buttonMapControlOption;

        private StackLayout _layoutLeft;
        private StackLayout _layoutRight;

        private MapControlBoxView _mapControlBox;
        /// <summary>
        /// Tracks whether the settings button should open or close the box; DismissMapControlBox
        /// and ResetMapControlBoxStatus clear it.
        /// </summary>
        private bool _isMapControlBoxPresent;

        private readonly ITranslator _translator;
        private readonly IEventBus _eventBus;
        private double _heading;
        private bool _isDisposed;

        // Used for auto-hide of the map control.
        private DateTime _lastTouchTime;

        /// <summary>
        /// Returns the frame the overlay is moved to when the box opens; the default Rectangle.Zero
        /// makes ShowMapControlBox leave the overlay where it is.
        /// </summary>
        private Func<Rectangle> _funcMapBounds = () => Rectangle.Zero;

        /// <summary>
        /// Called each time the box is shown or refreshed, so it should return the current status
        /// rather than a cached one.
        /// </summary>
        private Func<MapControlStatus> _mapControlStatusFactory = () => new MapControlStatus();

        /// <summary>
        /// Read on every LayoutMapControlButton pass as the settings button's top margin, and
        /// exposed through GetYOfMapControlButton.
        /// </summary>
        private Func<double> _funMapControlButtonTopPadding = () => 0;

        /// <summary>
        /// Marshals UI updates; most event handlers here may arrive off the UI thread and go
        /// through this before touching views.
        /// </summary>
        private IInvoker _threadInvoker;

        private InteractiveMapDelegate _mapDelegate;

        public void SetFuncMapBounds(Func<Rectangle> funcMapBounds)
        {
            _funcMapBounds = funcMapBounds;
        }

        public void SetMapControlStatusFactory(Func<MapControlStatus> mapControlStatusFactory)
            => _mapControlStatusFactory = mapControlStatusFactory;

        public void SetMapControlButtonTopPaddingFactory(Func<double> func)
            => _funMapControlButtonTopPadding = func;

        public double GetYOfMapControlButton()
        {
            return _funMapControlButtonTopPadding();
        }

        /// <summary>
        /// The setter changes visibility at once, then lets UpdateFollowVehicleButton re-evaluate
        /// on the invoker, so clearing the flag still hides the button while the map is following.
        /// </summary>
        public bool IsFollowVehicleButtonForceHidden
        {
            get => _isFollowVehicleButtonForceHidden;
            set
            {
                _isFollowVehicleButtonForceHidden = value;
                _followVehicle.IsVisible = !_isFollowVehicleButtonForceHidden;
                UpdateFollowVehicleButton(_mapDelegate);
            }
        }

        public event System.Action SwitchToDefaultMapType = () => { };
        public event System.Action SwitchToSatelliteMapType = () => { };
        public event System.Action SearchPOIs = () => { };
        public event System.Action RemovePOIs = () => { };
        public event System.Action SearchCustomMarkers = () => { };
        public event System.Action RemoveCustomMarkers = () => { };
        public event System.Action<bool> OnMapControlBoxStatusChanged = (x) => { };

        /// <summary>
        /// False until InitializeUI has built the stack.
        /// </summary>
        public bool IsZoomToolVisible
        {
            get => _mapControls is null ? false : _mapControls.IsVisible;
        }

        public event System.Action<bool> OnMapZoomToolVisibilityChanged = (x) => { };
        public event System.Action OnFollowVehicle = () => { };

        /// <summary>
        /// Only gates hiding and re-showing; with it off, the stack stays in whatever visibility
        /// state the last Show or Hide call left.
        /// </summary>
        private bool _isMapControlsAutoHideEnabled;

        public bool IsMapControlsAutoHideEnabled
        {
            get
            {
                return _isMapControlsAutoHideEnabled;
            }

            set
            {
                _isMapControlsAutoHideEnabled = value;
            }
        }

        private AbsoluteLayout _mapOverlay;
        private bool _isFollowVehicleButtonForceHidden;

        public AbsoluteLayout MapOverlay
        {
            get
            {
                return _mapOverlay;
            }

            set
            {
                _mapOverlay = value;
            }
        }

        /// <summary>
        /// Reflects where AdjustLayoutForOrientation last placed the button, so it is only
        /// meaningful after a layout pass with a real size.
        /// </summary>
        public bool WillFollowVehicleButtonBeAtLeftSide => _layoutLeft.Children.Contains(_followVehicle);

        public bool ShouldSavePreference { get; set; }

        /// <summary>
        /// All three conditions must hold; e.g. no vehicle location yet means hidden even when not
        /// following.
        /// </summary>
        private bool ShouldShowFollowVehicleButton(InteractiveMapDelegate mapDelegate)
        {
            return !IsFollowVehicleButtonForceHidden && !mapDelegate.IsFollowingVehicle && mapDelegate.HasVehicleLocation;
        }

        public MapControlBoxView MapControlBox { get => _mapControlBox; }

        /// <summary>
        /// Showing the button also relayouts, restarts the idle timer and reveals the map controls,
        /// so the stack does not auto-hide while the button is offered.
        /// </summary>
        private void UpdateFollowVehicleButton(InteractiveMapDelegate mapDelegate)
        {
            _threadInvoker.Run(() =>
            {
                if (ShouldShowFollowVehicleButton(mapDelegate))
                {
                    AdjustLayoutForOrientation();
                    _lastTouchTime = DateTime.UtcNow;
                    _followVehicle.IsVisible = true;
                    ShowMapControls();
                }
                else
                {
                    _followVehicle.IsVisible = false;
                }
            });
        }

        /// <summary>
        /// InitializeUI must run before the delegate subscriptions below, because their handlers
        /// touch buttons it creates.
        /// </summary>
        public MapWidgets(
            InteractiveMapDelegate mapDelegate,
            IInvoker threadInvoker,
            IEventBus eventBus,
            ITranslator translator)
        {
            _mapDelegate = mapDelegate;
            _threadInvoker = threadInvoker;
            _eventBus = eventBus;
            _translator = translator;

            // The layout itself ignores touches, its children still receive them.
            CascadeInputTransparent = false;
            InputTransparent = true;

            // Builds every button and places the stacks; width and height are still unset here, so
            // AdjustLayoutForOrientation returns early until SizeChanged fires.
            InitializeUI();

            _lastTouchTime = DateTime.UtcNow;
            // Both following and vehicle-availability changes re-evaluate the same show rule; the
            // bool argument is ignored and the delegate's current state is read instead.
            mapDelegate.OnFollowVehicleChange += following => UpdateFollowVehicleButton(mapDelegate);

            mapDelegate.OnHasVehicleChange += following => UpdateFollowVehicleButton(mapDelegate);

            mapDelegate.OnRotationChange += SetHeading;
            mapDelegate.OnTiltChange += SetTilt;
            mapDelegate.OnZoomChange += UpdateZoomButtonStatus;

            // Idle loop runs until Dispose sets _isDisposed. It reads state off the UI thread and
            // hands the actual hide to the invoker.
            new Thread(() =>
            {
                while (!_isDisposed)
                {
                    // Clamped at zero so a clock step backwards cannot give a negative sleep.
                    var deltaSeconds = Math.Max(0.0, (DateTime.UtcNow - _lastTouchTime).TotalSeconds);
                    // Example: last touch 12 s ago, stack visible, auto-hide on, follow button
                    // hidden, so the stack is hidden; at 8 s nothing happens.
                    if (_mapControls.IsVisible && IsMapControlsAutoHideEnabled && deltaSeconds > 10 && !this._followVehicle.IsVisible)
                    {
                        _threadInvoker.Run(delegate { this.HideMapControls(); });
                    }

                    // Sleeps as long as the current idle time, capped at 10 s. Touched 3 s ago:
                    // sleep 3 s, then 6 s elapsed sleep 6 s, then 12 s triggers the hide and later
                    // passes sleep 10 s.
                    Thread.Sleep((int)(Math.Min(10, deltaSeconds) * 1000.0));
                }
            }).Start();

            // Registers the [Handle] methods, such as Handle(EvtSetTrafficSupplementStatus), with
            // the event bus.
            _eventBus.Register(this);

            // Rotation changes the size, so the follow button is re-placed and an existing box
            // refreshed on each resize.
            SizeChanged += (s, e) =>
            {
                AdjustLayoutForOrientation();
                _mapControlBox?.Update();
            };
        }

        /// <summary>
        /// Visibility is set right after the fade starts; listeners are told and the settings
        /// button is re-laid out, because its margin depends on the stack being visible.
        /// </summary>
        public void HideMapControls()
        {
            _mapControls.ProxyFadeTo(0.0, 250U);
            _mapControls.IsVisible = false;
            OnMapZoomToolVisibilityChanged(false);
            LayoutMapControlButton();
        }

        /// <summary>
        /// Mirror of HideMapControls; called on touches, on follow-button reveal and by
        /// ShowMapControlsAndFollowVechicleButton.
        /// </summary>
        public void ShowMapControls()
        {
            _mapControls.ProxyFadeTo(1.0, 250U);
            _mapControls.IsVisible = true;
            OnMapZoomToolVisibilityChanged(true);
            LayoutMapControlButton();
        }

        /// <summary>
        /// Computes the settings button margin: always the factory's top padding, plus a right
        /// margin when the visible stack would crowd a short landscape view.
        /// </summary>
        private void LayoutMapControlButton()
        {
            var mapView = UIHelper.GetAbsoluteBounds(this);

            var margin_y = _funMapControlButtonTopPadding();
            var isNoNeedToAddMarginX = true;

            // Only a visible stack on a small landscape screen can collide with the settings
            // button.
            if (_mapControls.IsVisible && UIHelper.IsLandscape && UISizeManager.IsSmallScreen)
            {
                var controllsMargin_x = UISizeManager.ScaledX(16);
                //if the height of map control button, map control stack is greater than height of map view
                if (!mapView.IsEmpty && mapView.Height - _mapControls.Height - BadgeButton.DefaultSize <= BadgeButton.DefaultSize)
                {
                    isNoNeedToAddMarginX = false;
                }
            }

            // Example with DefaultSize 48 and view height 300: stack height 200 leaves 52 > 48, so
            // no side margin; stack height 210 leaves 42, so right margin 72.
            if (isNoNeedToAddMarginX)
            {
                _buttonMapControlOption.Margin = new Thickness(0, margin_y, 0, 0);
            }
            else
            {
                _buttonMapControlOption.Margin = new Thickness(0, margin_y, 1.5 * BadgeButton.DefaultSize, 0);
            }
        }

        /// <summary>
        /// Every tap is reported on the bus, but only with auto-hide enabled does it restart the
        /// idle timer's effect by showing the stack.
        /// </summary>
        public void OnMapTapped(Point point)
        {
            _eventBus.Post(new MapActivity("Tap"));
            _threadInvoker.Run(delegate
            {
                _lastTouchTime = DateTime.UtcNow;
                if (IsMapControlsAutoHideEnabled)
                {
                    ShowMapControls();
                }
            });
        }

        /// <summary>
        /// Listeners are notified before the delegate starts following.
        /// </summary>
        private void FollowVehicle()
        {
            OnFollowVehicle();
            _mapDelegate.FollowVehicle();
        }
                
        private void InitializeUI()
        {
            var font = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.MediumLarge);
            // Follow vehicle icon.
            var palette = ColorPalette.CurrentPalette;
            // Initial visibility uses only IsFollowingVehicle; the full rule in
            // ShouldShowFollowVehicleButton applies from the first delegate event.
            _followVehicle = new BadgeButton(BadgeButton.Vehicle, palette.NavigationBarForeground,
                palette.NavigationBarBackground, double.MaxValue, font)
            {
                AutomationId = "Map.ButtonFollowVehicle",
                IsVisible =  !_mapDelegate.IsFollowingVehicle,
                HorizontalOptions = LayoutOptions.End,
                IconRotation = 45,
                HasShadow = true,
                Command = new Command(FollowVehicle)
            };

            // Compass.
            _compass = new BadgeButton(BadgeButton.Compass, new Color(0.137, 0.161, 0.188), Color.White.MultiplyAlpha(0.5),
                double.MaxValue, double.MaxValue)
            {
                AutomationId = "Map.ButtonCompass",
                HasCircleBackground = true,
                Command = new Command(() =>
                {
                    _mapDelegate.ToggleNorthUp();
                    _eventBus.Post(new CompassClicked());
                    if (ShouldSavePreference)
                    {
                        Preferences.Set<InteractiveMapDelegate.MapOrientation>("com.zennetia.navglobal.settings.MapOrientation", 
                            _mapDelegate.Orientation);
                    }
                })
            };

            // Passes null as its second colour; UpdateColors later sets its text colour from the
            // palette.
            _buttonMapControlOption = new BadgeButton(
                BadgeButton.MapSetting,
                null,
                Color.White.MultiplyAlpha(0.8),
                double.MaxValue,
                double.MaxValue)
            {
                Opacity = 0.8,
                AutomationId = "Map.ButtonSettings",
                HasCircleBackground = true,
                Command = new Command(() =>
                {
                    // Toggle: opens the box when none is shown, otherwise dismisses it.
                    if (!_isMapControlBoxPresent)
                        ShowMapControlBox();
                    else
                        DismissMapControlBox();
                })
            };

            // Each button handler resets _lastTouchTime, so using the stack keeps it from
            // auto-hiding.
            _mapControls = new ButtonStack
            {
                Buttons = new[]
                {
                    _perspective = new BadgeButton(BadgeButton.TiltPerspective, width: double.MaxValue, height: double.MaxValue)
                    {
                        AutomationId = "Map.Button3D",
                        Command = new Command(() =>
                        {
                            // The saved tilt is the delegate's target after toggling, not the
                            // current animated value.
                            _lastTouchTime = DateTime.UtcNow;
                            _mapDelegate.ToggleTilt();
                            if (ShouldSavePreference)
                            {
                                Preferences.Set<double>("com.zennetia.navglobal.settings.MapTilt", _mapDelegate.TargetTilt);
                            }
                        })
                    },
                    _zoomIn = new BadgeButton(BadgeButton.Plus)
                    {
                        AutomationId = "Map.ButtonZoomIn",
                        Command = new Command(() =>
                        {
                            _lastTouchTime = DateTime.UtcNow;
                            _mapDelegate.ZoomIn();

                            // Traffic manager is optional; when present it learns of the user zoom
                            // and the new zoom level read back from the map.
                            _mapDelegate.TrafficManager?.OnUserZoomIn();
                            _mapDelegate.TrafficManager?.OnZoomLevelChanged(_mapDelegate.Map.GetZoomLevel());
                            if (ShouldSavePreference)
                            {
                                Preferences.Set<double>("com.zennetia.navglobal.settings.MapAltitude", _mapDelegate.TargetAltitude);
                            }
                        })
                    },
                    _zoomOut = new BadgeButton(BadgeButton.Minus)
                    {
                        AutomationId = "Map.ButtonZoomOut",
                        Command = new Command(() =>
                        {
                            _lastTouchTime = DateTime.UtcNow;
                            _mapDelegate.ZoomOut();

                            _mapDelegate.TrafficManager?.OnUserZoomOut();
                            _mapDelegate.TrafficManager?.OnZoomLevelChanged(_mapDelegate.Map.GetZoomLevel());
                            if (ShouldSavePreference)
                            {
                                Preferences.Set<double>("com.zennetia.navglobal.settings.MapAltitude", _mapDelegate.TargetAltitude);
                            }
                        })
                    }
                }
            };

            // Created empty here; Layout fills them.
            _layoutLeft = new StackLayout();
            _layoutRight = new StackLayout();

            Layout();
        }

        /// <summary>
        /// Rebuilds from scratch so it can be called again without duplicating children: compass
        /// top-left, controls bottom-right, settings button top-right.
        /// </summary>
        private void Layout()
        {
            Children.Clear();

            _layoutLeft.Children.Clear();
            _layoutRight.Children.Clear();

            _layoutLeft.Children.Add(_compass);
            _layoutRight.Children.Add(_mapControls);

            _layoutRight.Spacing = UISizeManager.ScaledY(8);

            // Proportional position (0,0) and (1,1) pin the stacks to opposite corners with auto
            // size.
            Children.Add(_layoutLeft, new Rectangle(0, 0, AutoSize, AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Children.Add(_layoutRight, new Rectangle(1, 1, AutoSize, AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // The combined flags evaluate to XProportional only, so X = 1 means the right edge and
            // Y = 0 is an absolute offset, shifted by the margin from LayoutMapControlButton.
            Children.Add(_buttonMapControlOption, new Rectangle(1, 0, AutoSize, AutoSize), AbsoluteLayoutFlags.PositionProportional&AbsoluteLayoutFlags.XProportional);

            AdjustLayoutForOrientation();
        }

        /// <summary>
        /// Moves only the follow button between stacks; Remove is a no-op when it is absent and
        /// Contains stops it being added twice.
        /// </summary>
        public void AdjustLayoutForOrientation()
        {
            //initial layout methods may trigger this code but width and height has not been set
            //ignore it
            if (Width < 0 || Height < 0)
                return;

            // Phone landscape: follow button goes to the left stack, below the compass.
            if (UIHelper.IsPhone && UIHelper.IsLandscape)
            {
                _layoutRight.Children.Remove(_followVehicle);

                if (!_layoutLeft.Children.Contains(_followVehicle))
                    _layoutLeft.Children.Add(_followVehicle);
            }
            else
            {
                // Other cases: index 0 of the right stack, above the map controls.
                _layoutLeft.Children.Remove(_followVehicle);

                if (!_layoutRight.Children.Contains(_followVehicle))
                      _layoutRight.Children.Insert(0, _followVehicle);
            }

            LayoutMapControlButton();
        }

        /// <summary>
        /// Sets the flag on the invoker; the idle thread notices it after its current sleep of up
        /// to 10 s.
        /// </summary>
        public void Dispose()
        {
            _threadInvoker.Run(delegate
            {
                _isDisposed = true;
            });
        }

        /// <summary>
        /// Both states are recomputed on each zoom change, e.g. at maximum zoom only zoom-out stays
        /// enabled.
        /// </summary>
        private void UpdateZoomButtonStatus()
        {
            _threadInvoker.Run(delegate
            {
                _zoomIn.IsEnabled = !_mapDelegate.IsAtMaxZoomLevel();
                _zoomOut.IsEnabled = !_mapDelegate.IsAtMinZoomLevel();
            });
        }

        /// <summary>
        /// Unlike UpdateFollowVehicleButton, this sets visibility directly without the invoker and
        /// without relayout.
        /// </summary>
        public void ShowMapControlsAndFollowVechicleButton()
        {
            this.ShowMapControls();
            this._followVehicle.IsVisible = ShouldShowFollowVehicleButton(_mapDelegate);
        }

        /// <summary>
        /// Applied before each compass rotation on Android only.
        /// </summary>
        private void FixAnchorPointOnAndroid()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                this._compass.IconAnchorX = 0.5;
                this._compass.IconAnchorY = 0.49;
            }
        }

        /// <summary>
        /// Updates are throttled: the rotation is stored and applied only when it differs from the
        /// last applied heading by more than 5 degrees per MathUtil.HeadingDiff. E.g. last 0, new 3
        /// is ignored; new 7 rotates the icon to -7.
        /// </summary>
        public void SetHeading(double heading)
        {
            // _heading is updated on the calling thread before the UI work is queued, so later
            // calls compare against the new value at once.
            if (Math.Abs(MathUtil.HeadingDiff(heading, _heading)) > 5d)
            {
                _heading = heading;
                _threadInvoker.Run(delegate
                {
                    FixAnchorPointOnAndroid();
                    _compass.IconRotation = -heading;
                });
            }
        }

        /// <summary>
        /// Hysteresis around MidTilt: the glyph changes only when crossing it, and a tilt exactly
        /// at MidTilt leaves it unchanged.
        /// </summary>
        public void SetTilt(double tilt)
        {
            _threadInvoker.Run(delegate
            {
                // Below MidTilt the button shows the overhead glyph; above it the perspective
                // glyph.
                if (tilt < InteractiveMapDelegate.MidTilt && _isTilted)
                {
                    _perspective.Text = BadgeButton.TiltOverhead.ToString();
                    _isTilted = false;
                }
                else if (tilt > InteractiveMapDelegate.MidTilt && !_isTilted)
                {
                    _perspective.Text = BadgeButton.TiltPerspective.ToString();
                    _isTilted = true;
                }
            });
        }

        /// <summary>
        /// Compass colours are not part of the palette update; they keep the values set in
        /// InitializeUI.
        /// </summary>
        public void UpdateColors(IColorScheme palette)
        {
            _mapControls.BackgroundColor = palette.ButtonBackground;
            _mapControls.Color = palette.ButtonForeground;

            _buttonMapControlOption.BackgroundColor = palette.ButtonBackground;
            _buttonMapControlOption.TextColor = palette.ButtonForeground;
            
            _followVehicle.TextColor = palette.NavigationBarForeground;
            _followVehicle.BackgroundColor = palette.NavigationBarBackground;
        }

        /// <summary>
        /// Restores orientation and tilt stored by the compass and 3D buttons; the altitude saved
        /// by the zoom buttons is not read here.
        /// </summary>
        public void ApplyPreferences()
        {
            _mapDelegate.Orientation = Preferences.Get<InteractiveMapDelegate.MapOrientation>("com.zennetia.navglobal.settings.MapOrientation");
            _mapDelegate.TiltTo(Preferences.Get<double>("com.zennetia.navglobal.settings.MapTilt"));
        }       

        /// <summary>
        /// Reuses one MapControlBoxView across openings, refreshing it with a fresh status instead
        /// of rebuilding.
        /// </summary>
        private void ShowMapControlBox()
        {
            _isMapControlBoxPresent = true;

            // A Zero frame from the default factory skips moving the overlay.
            var frame = _funcMapBounds();
            if (frame != Rectangle.Zero)
                UIHelper.LayoutToAbsoluteLocation(MapOverlay, frame);

            var status = _mapControlStatusFactory();
            // Remembered so the event wiring below happens once; wiring a cached instance again
            // would raise each event several times per click.
            var isNewBox = _mapControlBox is null;
            if (isNewBox)
            {
                _mapControlBox = new MapControlBoxView(_translator, status);
            }
            else
            {
                _mapControlBox.Update(status);
            }
            //To prevent MapControlBox being override by zoom buttons
            _mapControlBox.Margin = (Thickness)0;
            // These handlers are added once, when the box is first created, and stay with the
            // cached instance.
            if (isNewBox)
            {
                _mapControlBox.SwitchToDefaultMapType += () => SwitchToDefaultMapType();
                _mapControlBox.SwitchToSatelliteMapType += () => SwitchToSatelliteMapType();
                _mapControlBox.SearchPOIs += () => SearchPOIs();
                _mapControlBox.RemovePOIs += () => RemovePOIs();
                _mapControlBox.SearchCustomMarkers += () => SearchCustomMarkers();
                _mapControlBox.RemoveCustomMarkers += () => RemoveCustomMarkers();
                _mapControlBox.OnClose += () => DismissMapControlBox();
                _mapControlBox.SetTrafficStatus += (isTrafficEnabled) =>
                {
                    //Post Traffic switch status event for traffic taken into consideration as part of route calc
                    _eventBus.Post(new EvtSetTrafficSupplementStatus(isTrafficEnabled));

                    // Besides posting the event, notifies the optional traffic manager of the
                    // user's choice.
                    if (isTrafficEnabled)
                    {
                        _mapDelegate.TrafficManager?.OnUserTurnOnTraffic();
                    }
                    else
                    {
                        _mapDelegate.TrafficManager?.OnUserTurnOffTraffic();
                    }
                };
            }
            // Raised on every opening, including reuse of the cached box.
            OnMapControlBoxStatusChanged(true);
        }

        /// <summary>
        /// Does nothing before the first opening.
        /// </summary>
        public void UpdateMapControlBox()
        {
            if (_mapControlBox != null)
            {
                var status = _mapControlStatusFactory();
                _mapControlBox.Update(status);
            }
        }

        /// <summary>
        /// Clears the box's own state and marks it closed, without removing it from the overlay.
        /// </summary>
        public void ResetMapControlBoxStatus()
        {
            _mapControlBox?.ResetStatus();
            _isMapControlBoxPresent = false;
        }

        /// <summary>
        /// The false notification is only sent when a box exists; the present flag is cleared
        /// either way.
        /// </summary>
        public void DismissMapControlBox()
        {
            if (_mapControlBox != null)
            {
                // MapOverlay must be set by the owner before a box exists, since it is
                // dereferenced here.
                MapOverlay.Children.Remove(_mapControlBox);
                OnMapControlBoxStatusChanged(false);
            }
            _isMapControlBoxPresent = false;
        }

        /// <summary>
        /// Invoked through the event bus registration in the constructor; the same event type is
        /// posted by the box's traffic switch handler, and the box's traffic state is updated on
        /// the invoker.
        /// </summary>
        [Zennetia.Navigation.Event.Handle]
        public void Handle(EvtSetTrafficSupplementStatus status)
        {
            _threadInvoker.Run(delegate 
            {
                _mapControlBox?.OnTrafficStateChanged(status.IsEnabled);
            });
        }
    }
}
