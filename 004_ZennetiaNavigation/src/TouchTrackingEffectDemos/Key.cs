using Xamarin.Forms;

namespace TouchTrackingEffectDemos
{
    /// <summary>A key of the demo keyboard: its colour when up and when pressed.</summary>
    class Key : BoxView
    {
        public Color UpColor { get; set; }

        public Color DownColor { get; set; }
    }
}
