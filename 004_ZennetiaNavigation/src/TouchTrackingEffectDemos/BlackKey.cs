using Xamarin.Forms;

namespace TouchTrackingEffectDemos
{
    class BlackKey : Key
    {
        public BlackKey()
        {
            UpColor = Color.Black;
            // Lighter gray, so a pressed key stands out from the black resting color.
            DownColor = new Color(0.35);
            Color = UpColor;
        }
    }
}
