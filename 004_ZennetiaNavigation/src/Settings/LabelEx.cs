using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>The settings panels' label (SettingsPanel.BuildLabel).</summary>
    public class LabelEx : Label
    {
    }
}
