/*
 * Theme values read by the UI: mostly Xamarin.Forms colors named by the element they paint, plus a
 * few doubles for opacity and strings for icon paths and logos. HasNotch is the only settable
 * member, so a scheme instance also carries that device flag for the code that reads it.
 * IColorSchemeService exposes the instance in use as CurrentScheme and raises property-change
 * notifications, so views can listen to the service to learn when the scheme it holds changes.
 */
using Xamarin.Forms;

namespace Zennetia.Navigation.Colors
{
    public interface IColorScheme
    {

        /// <summary>
        /// This is writable, unlike every other member here, so any code holding the scheme can set
        /// it.
        /// </summary>
        bool HasNotch { get; set; }

        Color ButtonBackground { get; }

        Color ButtonForeground { get; }

        Color SimpleButtonEnabled { get; }

        Color UnselectedButton { get; }

        Color TextButtonBackground { get; }

        Color TextButtonForeground { get; }

        Color DarkText { get; }

        Color BlackText { get; }

        Color MediumLightText { get; }

        Color DisabledText { get; }

        Color LightText { get; }

        Color DisabledTextOnLightBackground { get; }

        Color PlaceholderLightBackground { get; }

        Color MajorViewForeground { get; }

        Color MajorViewBackground { get; }

        Color LightBackground { get; }

        Color OffLightBackground { get; }

        Color DurationForeground { get; }

        Color DisabledBackground { get; }

        /// <summary>
        /// Plain named colors, as opposed to the role-named entries above and below.
        /// </summary>
        Color White { get; }
        Color Black { get; }
        Color Green { get; }
        Color Red { get; }
        Color Orange { get; }
        Color Silver { get; }
        Color Blue { get; }
        Color BlueBlack { get; }
        Color Yellow { get; }
        Color Gray { get; }

        Color NavigationBarBackground { get; }

        Color NavigationBarForeground { get; }

        Color NavigationBarHazmatSettingsBackground { get; }

        Color NavigationBarHazmatSettingsForeground { get; }

        Color NavigationBarDisabled { get; }

        Color SearchBarBackground { get; }

        Color SearchBarForeground { get; }

        Color ListViewSelectedItemBackground { get; }

        Color FeedbackBackground { get; }

        Color FeedbackForeground { get; }

        Color FeedbackButtonForeground { get; }

        Color MenuBackground { get; }

        Color MenuSelectedText { get; }

        Color MenuSelectedBackground { get; }

        Color MenuText { get; }

        Color ResumeBackground { get; }

        Color ResumeForeground { get; }

        Color Shadow { get; }
        Color TranslucentShadow { get; }

        Color NonMapBackground { get; }

        Color NonMapForeground { get; }

        Color NonMapMutedForeground { get; }

        Color NonMapButtonBackground { get; }

        Color NonMapButtonForeground { get; }

        Color NonMapButtonForegroundDisabled { get; }

        Color SearchViewMenuBackground { get; }

        Color SearchViewMenuSelectedBackground { get; }

        Color SearchViewMenuText { get; }

        /// <summary>
        /// Login colors give the button separate enabled and disabled values for both background
        /// and text.
        /// </summary>
        Color LoginBackground { get; }

        Color LoginInputBackground { get; }

        Color LoginInputForeground { get; }

        Color LoginInputPlaceholder { get; }

        Color LoginDisclaimerText { get; }

        Color LoginSSODisclaimerText { get; }

        Color LoginButtonBackgroundEnabled { get; }

        Color LoginButtonBackgroundDisabled { get; }

        Color LoginButtonTextEnabled { get; }

        Color LoginButtonTextDisabled { get; }

        /// <summary>
        /// Status backgrounds for On, Off, SB and Driving; the next two are separate colors for the
        /// current status and a clock-in violation.
        /// </summary>
        Color BackgroundHosCurrentStatusOn { get; }

        Color BackgroundHosCurrentStatusOff { get; }

        Color BackgroundHosCurrentStatusSB { get; }

        Color BackgroundHosCurrentStatusDriving { get; }

        Color HosCurrentStatus { get; }

        Color HosClockInViolation { get; }

        Color DestinationBoxBackgroundMapView { get; }

        Color DestinationBoxBackgroundSafety { get; }

        Color DeviceStatusBarbackgroundColor { get; }

        Color ArrivalViewMarkJobCompleteBackground { get; }

        Color ArrivalViewMarkJobCompleteText { get; }

        /// <summary>
        /// Route drawing: route and access path lines, then fill and outline pairs for departure
        /// and destination yards.
        /// </summary>
        Color RoutePath { get; }

        Color AccessPath { get; }

        Color DepartureYard { get; }

        Color DepartureYardOutline { get; }

        Color DestinationYard { get; }

        Color DestinationYardOutline { get; }

        /// <summary>
        /// A double, not a Color, used for yard marker opacity.
        /// </summary>
        double MarkerYardOpacity { get; }

        /// <summary>
        /// Strings naming the traffic toggle icon images, so each scheme can supply its own pair.
        /// </summary>
        string TrafficEnabledIconPath { get; }

        string TrafficDisabledIconPath { get; }

        /// <summary>
        /// Turn icon values are doubles too, with separate opacity and transparent settings.
        /// </summary>
        double TurnIconOpacity { get; }

        double TurnIconTransparent { get; }

        Color VisualTurnNotificationBackground { get; }

        Color ThemeColor { get; }

        Color LinkTextForeground { get; }

        Color DidYouKnowBackground { get; }

        Color DidYouKnowCheckBoxCheck { get; }

        Color DidYouKnowCheckBoxFillChecked { get; }

        Color DidYouKnowCheckBoxFillUnchecked { get; }

        Color FeedbackOverlayOptions { get; }

        Color AlertBoxUICardBackground { get; }

        /// <summary>
        /// Road restriction colors cover the icon, the warning bar and text in the direction list.
        /// </summary>
        Color RoadRestrictionIconForegroundColor { get; }

        Color RoadRestrictionIconBackgroundColor { get; }

        Color RoadRestrictionWarningBarBackgroundColor { get; }

        Color RoadRestrictionWarningBarTextColor { get; }

        Color RoadRestrictionTextColorInDirectionList { get; }

        Color SkyBlue { get; }

        Color TextColorButtonSetVehicleLocation { get; }

        /// <summary>
        /// Green, amber and grey backgrounds for the Belbemex HOS status.
        /// </summary>
        Color BackgroundBelbemexHosStatusGreen { get; }

        Color BackgroundBelbemexHosStatusAmber { get; }

        Color BackgroundBelbemexHosStatusGrey { get; }

        Color GreyAlertBoxTextColor { get; }

        /// <summary>
        /// A string path, not a Color, for the grey alert box's round warning icon.
        /// </summary>
        string GreyAlertBoxWarningRoundIconPath { get; }

        Color NavigationText { get; }

        /// <summary>
        /// Two logo values given as strings rather than colors.
        /// </summary>
        string DalradexConnectLogo { get; }
        string DalradexGlobalNavigationLogo { get; }
    }
}
