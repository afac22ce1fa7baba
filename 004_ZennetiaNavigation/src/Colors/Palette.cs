using System.Collections.Generic;
using Xamarin.Forms;

namespace Zennetia.Navigation.Colors
{
    /// <summary>
    /// One colour scheme of the app, day or night: each colour is its column of the table below
    /// (RRGGBB, or AARRGGBB with alpha), images take the mode's file suffix.
    /// </summary>
    public class Palette : IColorScheme
    {
        readonly NightMode _mode;

        public Palette(NightMode mode)
        {
            // The mode is fixed for the life of the instance. Any mode other than Night, Auto
            // included, reads the day column and the day file names.
            _mode = mode;
        }

        /// <summary>Day or Night.</summary>
        public NightMode Mode => _mode;

        /// <summary>
        /// Throws KeyNotFoundException when a property has no row in Table. Rows are keyed by
        /// nameof, so renaming a property renames its key along with it.
        /// </summary>
        Color Get(string name)
        {
            var (day, night) = Table[name];
            // Parsed again on every read, with no caching. Color.FromHex reads six digits as
            // RRGGBB and eight as AARRGGBB. For example, Shadow at night is "60000000": alpha 0x60
            // is 96 of 255, about 38% opaque, over RGB 000000.
            return Color.FromHex(_mode == NightMode.Night ? night : day);
        }

        /// <summary>
        /// Only a literal ".png", matched case-sensitively, gets the suffix, and every occurrence
        /// is replaced. "traffic_on.png" becomes "traffic_on_night.png" at night, while a name
        /// without ".png" stays the same in both modes.
        /// </summary>
        string DayNightFileName(string fileName) =>
            _mode == NightMode.Night ? fileName.Replace(".png", "_night.png") : fileName;

        /// <summary>
        /// The only settable member, and not tied to the mode. Each instance keeps its own value,
        /// so setting it on the day palette leaves the night palette unchanged.
        /// </summary>
        public bool HasNotch { get; set; }
        /// <summary>
        /// Each colour is looked up on every access. A bound view shows the other mode only after
        /// it is given the other Palette instance, since a palette never changes its mode.
        /// </summary>
        public Color ButtonBackground => Get(nameof(ButtonBackground));
        public Color ButtonForeground => Get(nameof(ButtonForeground));
        public Color SimpleButtonEnabled => Get(nameof(SimpleButtonEnabled));
        public Color UnselectedButton => Get(nameof(UnselectedButton));
        public Color TextButtonBackground => Get(nameof(TextButtonBackground));
        public Color TextButtonForeground => Get(nameof(TextButtonForeground));
        /// <summary>
        /// ColorPalette.DarkText forwards to this property of whichever palette is current.
        /// </summary>
        public Color DarkText => Get(nameof(DarkText));
        public Color BlackText => Get(nameof(BlackText));
        public Color MediumLightText => Get(nameof(MediumLightText));
        public Color DisabledText => Get(nameof(DisabledText));
        public Color LightText => Get(nameof(LightText));
        public Color DisabledTextOnLightBackground => Get(nameof(DisabledTextOnLightBackground));
        public Color PlaceholderLightBackground => Get(nameof(PlaceholderLightBackground));
        public Color MajorViewForeground => Get(nameof(MajorViewForeground));
        public Color MajorViewBackground => Get(nameof(MajorViewBackground));
        public Color LightBackground => Get(nameof(LightBackground));
        public Color OffLightBackground => Get(nameof(OffLightBackground));
        public Color DurationForeground => Get(nameof(DurationForeground));
        public Color DisabledBackground => Get(nameof(DisabledBackground));
        public Color White => Get(nameof(White));
        public Color Black => Get(nameof(Black));
        public Color Green => Get(nameof(Green));
        public Color Red => Get(nameof(Red));
        public Color Orange => Get(nameof(Orange));
        public Color Silver => Get(nameof(Silver));
        public Color Blue => Get(nameof(Blue));
        public Color BlueBlack => Get(nameof(BlueBlack));
        public Color Yellow => Get(nameof(Yellow));
        public Color Gray => Get(nameof(Gray));
        public Color NavigationBarBackground => Get(nameof(NavigationBarBackground));
        public Color NavigationBarForeground => Get(nameof(NavigationBarForeground));
        public Color NavigationBarHazmatSettingsBackground => Get(nameof(NavigationBarHazmatSettingsBackground));
        public Color NavigationBarHazmatSettingsForeground => Get(nameof(NavigationBarHazmatSettingsForeground));
        public Color NavigationBarDisabled => Get(nameof(NavigationBarDisabled));
        public Color SearchBarBackground => Get(nameof(SearchBarBackground));
        public Color SearchBarForeground => Get(nameof(SearchBarForeground));
        public Color ListViewSelectedItemBackground => Get(nameof(ListViewSelectedItemBackground));
        public Color FeedbackBackground => Get(nameof(FeedbackBackground));
        public Color FeedbackForeground => Get(nameof(FeedbackForeground));
        public Color FeedbackButtonForeground => Get(nameof(FeedbackButtonForeground));
        public Color MenuBackground => Get(nameof(MenuBackground));
        public Color MenuSelectedText => Get(nameof(MenuSelectedText));
        public Color MenuSelectedBackground => Get(nameof(MenuSelectedBackground));
        public Color MenuText => Get(nameof(MenuText));
        public Color ResumeBackground => Get(nameof(ResumeBackground));
        public Color ResumeForeground => Get(nameof(ResumeForeground));
        public Color Shadow => Get(nameof(Shadow));
        public Color TranslucentShadow => Get(nameof(TranslucentShadow));
        public Color NonMapBackground => Get(nameof(NonMapBackground));
        public Color NonMapForeground => Get(nameof(NonMapForeground));
        public Color NonMapMutedForeground => Get(nameof(NonMapMutedForeground));
        public Color NonMapButtonBackground => Get(nameof(NonMapButtonBackground));
        public Color NonMapButtonForeground => Get(nameof(NonMapButtonForeground));
        public Color NonMapButtonForegroundDisabled => Get(nameof(NonMapButtonForegroundDisabled));
        public Color SearchViewMenuBackground => Get(nameof(SearchViewMenuBackground));
        public Color SearchViewMenuSelectedBackground => Get(nameof(SearchViewMenuSelectedBackground));
        public Color SearchViewMenuText => Get(nameof(SearchViewMenuText));
        public Color LoginBackground => Get(nameof(LoginBackground));
        public Color LoginInputBackground => Get(nameof(LoginInputBackground));
        public Color LoginInputForeground => Get(nameof(LoginInputForeground));
        public Color LoginInputPlaceholder => Get(nameof(LoginInputPlaceholder));
        public Color LoginDisclaimerText => Get(nameof(LoginDisclaimerText));
        public Color LoginSSODisclaimerText => Get(nameof(LoginSSODisclaimerText));
        public Color LoginButtonBackgroundEnabled => Get(nameof(LoginButtonBackgroundEnabled));
        public Color LoginButtonBackgroundDisabled => Get(nameof(LoginButtonBackgroundDisabled));
        public Color LoginButtonTextEnabled => Get(nameof(LoginButtonTextEnabled));
        public Color LoginButtonTextDisabled => Get(nameof(LoginButtonTextDisabled));
        public Color BackgroundHosCurrentStatusOn => Get(nameof(BackgroundHosCurrentStatusOn));
        public Color BackgroundHosCurrentStatusOff => Get(nameof(BackgroundHosCurrentStatusOff));
        public Color BackgroundHosCurrentStatusSB => Get(nameof(BackgroundHosCurrentStatusSB));
        public Color BackgroundHosCurrentStatusDriving => Get(nameof(BackgroundHosCurrentStatusDriving));
        public Color HosCurrentStatus => Get(nameof(HosCurrentStatus));
        public Color HosClockInViolation => Get(nameof(HosClockInViolation));
        public Color DestinationBoxBackgroundMapView => Get(nameof(DestinationBoxBackgroundMapView));
        public Color DestinationBoxBackgroundSafety => Get(nameof(DestinationBoxBackgroundSafety));
        public Color DeviceStatusBarbackgroundColor => Get(nameof(DeviceStatusBarbackgroundColor));
        public Color ArrivalViewMarkJobCompleteBackground => Get(nameof(ArrivalViewMarkJobCompleteBackground));
        public Color ArrivalViewMarkJobCompleteText => Get(nameof(ArrivalViewMarkJobCompleteText));
        public Color RoutePath => Get(nameof(RoutePath));
        public Color AccessPath => Get(nameof(AccessPath));
        public Color DepartureYard => Get(nameof(DepartureYard));
        public Color DepartureYardOutline => Get(nameof(DepartureYardOutline));
        public Color DestinationYard => Get(nameof(DestinationYard));
        public Color DestinationYardOutline => Get(nameof(DestinationYardOutline));
        /// <summary>
        /// These doubles and the icon file names have no row in Table. They are chosen in code per
        /// mode, so adding one needs no table entry.
        /// </summary>
        public double MarkerYardOpacity => _mode == NightMode.Night ? 0.6 : 0.5;
        public string TrafficEnabledIconPath => DayNightFileName("traffic_on.png");
        public string TrafficDisabledIconPath => DayNightFileName("traffic_off.png");
        public double TurnIconOpacity => _mode == NightMode.Night ? 0.9 : 1.0;
        public double TurnIconTransparent => _mode == NightMode.Night ? 0.3 : 0.4;
        public Color VisualTurnNotificationBackground => Get(nameof(VisualTurnNotificationBackground));
        public Color ThemeColor => Get(nameof(ThemeColor));
        public Color LinkTextForeground => Get(nameof(LinkTextForeground));
        public Color DidYouKnowBackground => Get(nameof(DidYouKnowBackground));
        public Color DidYouKnowCheckBoxCheck => Get(nameof(DidYouKnowCheckBoxCheck));
        public Color DidYouKnowCheckBoxFillChecked => Get(nameof(DidYouKnowCheckBoxFillChecked));
        public Color DidYouKnowCheckBoxFillUnchecked => Get(nameof(DidYouKnowCheckBoxFillUnchecked));
        public Color FeedbackOverlayOptions => Get(nameof(FeedbackOverlayOptions));
        public Color AlertBoxUICardBackground => Get(nameof(AlertBoxUICardBackground));
        public Color RoadRestrictionIconForegroundColor => Get(nameof(RoadRestrictionIconForegroundColor));
        public Color RoadRestrictionIconBackgroundColor => Get(nameof(RoadRestrictionIconBackgroundColor));
        public Color RoadRestrictionWarningBarBackgroundColor => Get(nameof(RoadRestrictionWarningBarBackgroundColor));
        public Color RoadRestrictionWarningBarTextColor => Get(nameof(RoadRestrictionWarningBarTextColor));
        public Color RoadRestrictionTextColorInDirectionList => Get(nameof(RoadRestrictionTextColorInDirectionList));
        public Color SkyBlue => Get(nameof(SkyBlue));
        public Color TextColorButtonSetVehicleLocation => Get(nameof(TextColorButtonSetVehicleLocation));
        public Color BackgroundBelbemexHosStatusGreen => Get(nameof(BackgroundBelbemexHosStatusGreen));
        public Color BackgroundBelbemexHosStatusAmber => Get(nameof(BackgroundBelbemexHosStatusAmber));
        public Color BackgroundBelbemexHosStatusGrey => Get(nameof(BackgroundBelbemexHosStatusGrey));
        public Color GreyAlertBoxTextColor => Get(nameof(GreyAlertBoxTextColor));
        public string GreyAlertBoxWarningRoundIconPath => DayNightFileName("warning_round.png");
        public Color NavigationText => Get(nameof(NavigationText));
        public string DalradexConnectLogo => DayNightFileName("dalradex_connect.png");
        public string DalradexGlobalNavigationLogo => DayNightFileName("dalradex_global_navigation.png");

        /// <summary>
        /// One row per colour property, with the Day column first and the Night column second. A
        /// missing row only surfaces when its property is read. A duplicate key makes the
        /// initializer's Add throw during type initialization, and then no Palette can be created
        /// at all.
        /// </summary>
        static readonly Dictionary<string, (string Day, string Night)> Table = new Dictionary<string, (string, string)>
        {
            { nameof(ButtonBackground), ("FFFFFF", "1C1C1E") },
            { nameof(ButtonForeground), ("1A1A1A", "E6E6E6") },
            { nameof(SimpleButtonEnabled), ("0073CB", "4FA3E0") },
            { nameof(UnselectedButton), ("0073CB", "4FA3E0") },
            { nameof(TextButtonBackground), ("FFFFFF", "1C1C1E") },
            { nameof(TextButtonForeground), ("1A1A1A", "E6E6E6") },
            { nameof(DarkText), ("1A1A1A", "E6E6E6") },
            { nameof(BlackText), ("1A1A1A", "E6E6E6") },
            { nameof(MediumLightText), ("1A1A1A", "E6E6E6") },
            { nameof(DisabledText), ("A0A0A0", "6E6E6E") },
            { nameof(LightText), ("1A1A1A", "E6E6E6") },
            { nameof(DisabledTextOnLightBackground), ("A0A0A0", "6E6E6E") },
            { nameof(PlaceholderLightBackground), ("A0A0A0", "6E6E6E") },
            { nameof(MajorViewForeground), ("1A1A1A", "E6E6E6") },
            { nameof(MajorViewBackground), ("FFFFFF", "1C1C1E") },
            { nameof(LightBackground), ("FFFFFF", "1C1C1E") },
            { nameof(OffLightBackground), ("FFFFFF", "1C1C1E") },
            { nameof(DurationForeground), ("1A1A1A", "E6E6E6") },
            { nameof(DisabledBackground), ("A0A0A0", "6E6E6E") },
            { nameof(White), ("FFFFFF", "FFFFFF") },
            { nameof(Black), ("000000", "000000") },
            { nameof(Green), ("2E9E44", "3DBE57") },
            { nameof(Red), ("D32F2F", "EF5350") },
            { nameof(Orange), ("F08C00", "FFA726") },
            { nameof(Silver), ("C0C0C0", "9E9E9E") },
            { nameof(Blue), ("0073CB", "4FA3E0") },
            { nameof(BlueBlack), ("0B1A2B", "0B1A2B") },
            { nameof(Yellow), ("F5C400", "FFD54F") },
            { nameof(Gray), ("808080", "9E9E9E") },
            { nameof(NavigationBarBackground), ("0073CB", "12263D") },
            { nameof(NavigationBarForeground), ("FFFFFF", "E0E0E0") },
            { nameof(NavigationBarHazmatSettingsBackground), ("0073CB", "12263D") },
            { nameof(NavigationBarHazmatSettingsForeground), ("FFFFFF", "E0E0E0") },
            { nameof(NavigationBarDisabled), ("A0A0A0", "6E6E6E") },
            { nameof(SearchBarBackground), ("FFFFFF", "1C1C1E") },
            { nameof(SearchBarForeground), ("1A1A1A", "E6E6E6") },
            { nameof(ListViewSelectedItemBackground), ("D6E9F8", "1E3A56") },
            { nameof(FeedbackBackground), ("FFFFFF", "1C1C1E") },
            { nameof(FeedbackForeground), ("1A1A1A", "E6E6E6") },
            { nameof(FeedbackButtonForeground), ("1A1A1A", "E6E6E6") },
            { nameof(MenuBackground), ("FFFFFF", "1C1C1E") },
            { nameof(MenuSelectedText), ("1A1A1A", "E6E6E6") },
            { nameof(MenuSelectedBackground), ("D6E9F8", "1E3A56") },
            { nameof(MenuText), ("1A1A1A", "E6E6E6") },
            { nameof(ResumeBackground), ("FFFFFF", "1C1C1E") },
            { nameof(ResumeForeground), ("1A1A1A", "E6E6E6") },
            { nameof(Shadow), ("40000000", "60000000") },
            { nameof(TranslucentShadow), ("40000000", "60000000") },
            { nameof(NonMapBackground), ("FFFFFF", "1C1C1E") },
            { nameof(NonMapForeground), ("1A1A1A", "E6E6E6") },
            { nameof(NonMapMutedForeground), ("A0A0A0", "6E6E6E") },
            { nameof(NonMapButtonBackground), ("FFFFFF", "1C1C1E") },
            { nameof(NonMapButtonForeground), ("1A1A1A", "E6E6E6") },
            { nameof(NonMapButtonForegroundDisabled), ("A0A0A0", "6E6E6E") },
            { nameof(SearchViewMenuBackground), ("FFFFFF", "1C1C1E") },
            { nameof(SearchViewMenuSelectedBackground), ("D6E9F8", "1E3A56") },
            { nameof(SearchViewMenuText), ("1A1A1A", "E6E6E6") },
            { nameof(LoginBackground), ("FFFFFF", "1C1C1E") },
            { nameof(LoginInputBackground), ("FFFFFF", "1C1C1E") },
            { nameof(LoginInputForeground), ("1A1A1A", "E6E6E6") },
            { nameof(LoginInputPlaceholder), ("A0A0A0", "6E6E6E") },
            { nameof(LoginDisclaimerText), ("1A1A1A", "E6E6E6") },
            { nameof(LoginSSODisclaimerText), ("1A1A1A", "E6E6E6") },
            { nameof(LoginButtonBackgroundEnabled), ("0073CB", "2B6FA8") },
            { nameof(LoginButtonBackgroundDisabled), ("A0A0A0", "6E6E6E") },
            { nameof(LoginButtonTextEnabled), ("FFFFFF", "E0E0E0") },
            { nameof(LoginButtonTextDisabled), ("A0A0A0", "6E6E6E") },
            { nameof(BackgroundHosCurrentStatusOn), ("2E9E44", "2E7D3A") },
            { nameof(BackgroundHosCurrentStatusOff), ("808080", "5E5E5E") },
            { nameof(BackgroundHosCurrentStatusSB), ("0073CB", "2B6FA8") },
            { nameof(BackgroundHosCurrentStatusDriving), ("F08C00", "C77700") },
            { nameof(HosCurrentStatus), ("0073CB", "4FA3E0") },
            { nameof(HosClockInViolation), ("D32F2F", "B71C1C") },
            { nameof(DestinationBoxBackgroundMapView), ("FFFFFF", "1C1C1E") },
            { nameof(DestinationBoxBackgroundSafety), ("FFFFFF", "1C1C1E") },
            { nameof(DeviceStatusBarbackgroundColor), ("FFFFFF", "1C1C1E") },
            { nameof(ArrivalViewMarkJobCompleteBackground), ("FFFFFF", "1C1C1E") },
            { nameof(ArrivalViewMarkJobCompleteText), ("1A1A1A", "E6E6E6") },
            { nameof(RoutePath), ("0073CB", "4FA3E0") },
            { nameof(AccessPath), ("0073CB", "4FA3E0") },
            { nameof(DepartureYard), ("FFE0B2", "5D4037") },
            { nameof(DepartureYardOutline), ("F08C00", "FFA726") },
            { nameof(DestinationYard), ("FFE0B2", "5D4037") },
            { nameof(DestinationYardOutline), ("F08C00", "FFA726") },
            { nameof(VisualTurnNotificationBackground), ("FFFFFF", "1C1C1E") },
            { nameof(ThemeColor), ("1A1A1A", "E6E6E6") },
            { nameof(LinkTextForeground), ("0073CB", "4FA3E0") },
            { nameof(DidYouKnowBackground), ("FFFFFF", "1C1C1E") },
            { nameof(DidYouKnowCheckBoxCheck), ("1A1A1A", "E6E6E6") },
            { nameof(DidYouKnowCheckBoxFillChecked), ("1A1A1A", "E6E6E6") },
            { nameof(DidYouKnowCheckBoxFillUnchecked), ("1A1A1A", "E6E6E6") },
            { nameof(FeedbackOverlayOptions), ("0073CB", "4FA3E0") },
            { nameof(AlertBoxUICardBackground), ("FFFFFF", "1C1C1E") },
            { nameof(RoadRestrictionIconForegroundColor), ("1A1A1A", "E6E6E6") },
            { nameof(RoadRestrictionIconBackgroundColor), ("FFFFFF", "1C1C1E") },
            { nameof(RoadRestrictionWarningBarBackgroundColor), ("D32F2F", "B71C1C") },
            { nameof(RoadRestrictionWarningBarTextColor), ("1A1A1A", "E6E6E6") },
            { nameof(RoadRestrictionTextColorInDirectionList), ("1A1A1A", "E6E6E6") },
            { nameof(SkyBlue), ("87CEEB", "5FA8C8") },
            { nameof(TextColorButtonSetVehicleLocation), ("1A1A1A", "E6E6E6") },
            { nameof(BackgroundBelbemexHosStatusGreen), ("2E9E44", "2E7D3A") },
            { nameof(BackgroundBelbemexHosStatusAmber), ("F08C00", "C77700") },
            { nameof(BackgroundBelbemexHosStatusGrey), ("808080", "5E5E5E") },
            { nameof(GreyAlertBoxTextColor), ("1A1A1A", "E6E6E6") },
            { nameof(NavigationText), ("1A1A1A", "E6E6E6") },
        };
    }
}
