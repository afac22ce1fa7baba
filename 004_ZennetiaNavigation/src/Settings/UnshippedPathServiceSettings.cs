/*
 * Builds a developer panel for the path service: labelled inputs for its URL, port and timeout in
 * milliseconds, followed by switches for fallback, detour and whether the service is used at all.
 * Every control binds through _settings.BindingPropertyName applied to the nameof of a view-model
 * property, and each gets a key string under Settings.PathService. Children are added one by one,
 * so the Add order is the on-screen order.
 */
using Xamarin.Forms;
using Zennetia.Navigation.ViewModels;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedPathServiceSettings : SettingsPanel
    {
        public UnshippedPathServiceSettings(SettingsViewModel settings) : base(settings)
        {
            var mainStack = new StackLayout { Padding = 0, Spacing = 0 };
            mainStack.Children.Add(Init());
            Content = mainStack;
        }

        private StackLayout Init()
        {
            var pathServiceUrl = new StackLayout();
            pathServiceUrl.Children.Add(BuildLabel("Path Service Url"));
            // nameof(_settings.PathServiceUrl) yields just "PathServiceUrl"; BindingPropertyName
            // then maps that member name to the path the input binds to.
            pathServiceUrl.Children.Add(BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.PathServiceUrl)),
                                                            Keyboard.Url, "Settings.PathService.Url"));
            var servicePort = new StackLayout();
            servicePort.Children.Add(BuildLabel("Path Service Port"));
            // Port and timeout get the numeric keyboard but, unlike the int inputs in the mapping
            // panel, no converter is passed.
            servicePort.Children.Add(BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.PathServicePort)),
                                                         Keyboard.Numeric, "Settings.PathService.Port"));
            var timeoutMs = new StackLayout();
            timeoutMs.Children.Add(BuildLabel("Path Service Timeout Ms"));
            timeoutMs.Children.Add(BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.PathServiceTimeoutMs)),
                                                       Keyboard.Numeric, "Settings.PathService.Timeout"));
            SwitchPanel allowFallback = new SwitchPanel(_settings, "Path Service Allow Fallback",
                                                        _settings.BindingPropertyName(nameof(_settings.PathServiceAllowFallback)),
                                                        "Settings.PathService.AllowFallBack");
            SwitchPanel allowDetour = new SwitchPanel(_settings, "Path Service Allow Detour",
                                                      _settings.BindingPropertyName(nameof(_settings.PathServiceAllowDetour)),
                                                      "Settings.PathService.AllowDetour");
            // The Use Path Service switch is added last. None of the controls above bind IsEnabled
            // to it, so they stay editable whichever way it is set.
            SwitchPanel pathService = new SwitchPanel(_settings, "Use Path Service",
                                                      _settings.BindingPropertyName(nameof(_settings.UsePathService)),
                                                      "Settings.PathService.UsePathService");
            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(pathServiceUrl);
            stackLayout.Children.Add(servicePort);
            stackLayout.Children.Add(timeoutMs);
            stackLayout.Children.Add(allowFallback);
            stackLayout.Children.Add(allowDetour);
            stackLayout.Children.Add(pathService);
            return stackLayout;
        }

    }
}
