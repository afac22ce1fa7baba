using Xamarin.Forms;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation.Helpers
{
    public static class CustomEditorExtensions
    {
        /// <summary>The editor's placeholder is the translation of the key, again when the locale changes.</summary>
        public static void BindCustomPlaceholderText(this CustomEditor editor, string key)
        {
            editor.SetBinding(CustomEditor.PlaceholderTextProperty, new Binding(nameof(ViewModels.BaseViewModel.Locale), BindingMode.OneWay, new TextTranslator(key))
            {
                FallbackValue = Platform.Translate(key)
            });
        }
    }
}
