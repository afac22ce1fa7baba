using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    /// A single-line label whose text shrinks to fit its width rather than wrap.
    /// </summary>
    public class AutoFitLabel : Label
    {
        public AutoFitLabel()
        {
            LineBreakMode = LineBreakMode.NoWrap;
        }
    }
}
