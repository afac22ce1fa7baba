using System.Linq;
using System.Reflection;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>
    /// The screen the app runs on (set by the platform at start and on rotation) and the helpers
    /// that bind translated texts and lay out views on it.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>Screen width in device-independent units.</summary>
        public static double Width { get; set; } = 360;

        public static double Height { get; set; } = 640;

        /// <summary>Pixels per device-independent unit.</summary>
        public static double DisplayDensity { get; set; } = 2;

        public static double StatusBarHeight { get; set; } = 24;

        public static Thickness SafeAreaInsets { get; set; } = new Thickness(0);

        public static bool IsPhone { get; set; } = true;

        public static bool IsPortrait => Height >= Width;

        public static bool IsLandscape => !IsPortrait;

        public static double ColumnSpacing() => UISizeManager.ScaledX(8);

        /// <summary>
        /// Binds the element's text to its binding context's Locale through the translator, so the
        /// text is the key's translation and follows a change of language.
        /// </summary>
        public static void BindText(this BindableObject element, string key)
        {
            // A page's text is its title.
            var fields = element.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var field = fields.FirstOrDefault(f => f.Name == "TextProperty") ?? fields.First(f => f.Name == "TitleProperty");
            var property = (BindableProperty)field.GetValue(null);
            element.SetBinding(property, new Binding(nameof(ViewModels.BaseViewModel.Locale), BindingMode.OneWay, new TextTranslator(key))
            {
                FallbackValue = Platform.Translate(key)
            });
        }

        public static View BuildLabeledTextEntryView(string labelKey, string bindingPath, string automationId)
        {
            return BuildTextEntryView(labelKey, bindingPath, automationId, false);
        }

        public static View BuildPasswordTextEntryView(string labelKey, string bindingPath, string automationId)
        {
            return BuildTextEntryView(labelKey, bindingPath, automationId, true);
        }

        static View BuildTextEntryView(string labelKey, string bindingPath, string automationId, bool isPassword)
        {
            var label = new Label { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Small) };
            BindText(label, labelKey);
            var entry = new TextEntry { IsPassword = isPassword, AutomationId = automationId, HasBorder = true };
            // The entry's placeholder carries the label's translation too.
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(ViewModels.BaseViewModel.Locale), BindingMode.OneWay, new TextTranslator(labelKey))
            {
                FallbackValue = Platform.Translate(labelKey)
            });
            entry.SetBinding(Entry.TextProperty, bindingPath, BindingMode.TwoWay);
            return new StackLayout { Spacing = 2, Children = { label, entry } };
        }

        /// <summary>The view's bounds relative to the page it is on.</summary>
        public static Rectangle GetAbsoluteBounds(VisualElement view)
        {
            double x = view.X, y = view.Y;
            for (var parent = view.Parent as VisualElement; parent != null && !(parent is Page); parent = parent.Parent as VisualElement)
            {
                x += parent.X;
                y += parent.Y;
            }
            return new Rectangle(x, y, view.Width, view.Height);
        }

        /// <summary>
        /// Places a child of an AbsoluteLayout at the bounds; proportional: x and y are fractions.
        /// </summary>
        public static void LayoutToAbsoluteLocation(View view, Rectangle bounds, bool absolute = true)
        {
            AbsoluteLayout.SetLayoutBounds(view, bounds);
            AbsoluteLayout.SetLayoutFlags(view, absolute ? AbsoluteLayoutFlags.None : AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
        }
    }
}
