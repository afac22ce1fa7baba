/*
 * Shows read-only information: the live traffic app ID and app code, bound from the view model,
 * and a Mixpanel token and URL read from stored preferences. Init builds the two bound labels and
 * then appends the block from BuildMixpanelInfo. The constructor wraps the result in an outer
 * stack with zero padding and spacing and sets it as Content.
 */
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedMixpanelSettings : SettingsPanel
{
    #region Construction

    public UnshippedMixpanelSettings(SettingsViewModel settings)
        : base(settings)
    {
        var panel = new StackLayout
        {
            Padding = 0.0,
            Spacing = 0.0
        };
        panel.Children.Add(Init());
        Content = panel;
    }

    #endregion

    #region Methods

    private StackLayout Init()
    {
        var appIdLabel = new Label
        {
            FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            VerticalOptions = LayoutOptions.Center
        };
        // The string format puts a prefix before the bound value, so an app ID of 12345 shows as
        // AppID: 12345. The label has no explicit source, so the path resolves against its
        // inherited BindingContext.
        appIdLabel.SetBinding(Label.TextProperty, nameof(_settings.LiveTrafficAppId), BindingMode.Default, null,
            "AppID: {0}");
        // The color path CurrentPalette.DarkText also resolves against the inherited
        // BindingContext, so the color follows that palette property instead of being fixed when
        // the label is built.
        appIdLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
        var appCodeLabel = new Label
        {
            FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            VerticalOptions = LayoutOptions.Center
        };
        appCodeLabel.SetBinding(Label.TextProperty, nameof(_settings.LiveTrafficAppCode), BindingMode.Default, null,
            "AppCode: {0}");
        appCodeLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
        var unshippedGlympseApiLinkPanel = new StackLayout();
        unshippedGlympseApiLinkPanel.Children.Add(appIdLabel);
        unshippedGlympseApiLinkPanel.Children.Add(appCodeLabel);
        unshippedGlympseApiLinkPanel.Children.Add(BuildMixpanelInfo());
        return unshippedGlympseApiLinkPanel;
    }

    /// <summary>
    /// Reads both preferences once, when the panel is built, and writes them into fixed text, so
    /// later changes are not shown until a new panel is made. If a value comes back null, the
    /// interpolation prints nothing after its colon. Only the text color is bound.
    /// </summary>
    private static View BuildMixpanelInfo()
    {
        var token = Preferences.Get<string>("com.zennetia.navglobal.settings.MixpanelToken");
        var url = Preferences.Get<string>("com.zennetia.navglobal.settings.MixpanelUrl");
        var mixpanelInfoLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Start,
            Text = $"Mixpanel token: {token}" + $"\nMixpanel URL: {url}"
        };
        mixpanelInfoLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
        // A Thickness with two values gives ScaledX(10) padding on the left and right and none on
        // the top and bottom.
        var container = new StackLayout
        {
            Padding = new Thickness(UISizeManager.ScaledX(10.0), 0.0),
            Children =
            {
                mixpanelInfoLabel
            }
        };
        return container;
    }

    #endregion
}
