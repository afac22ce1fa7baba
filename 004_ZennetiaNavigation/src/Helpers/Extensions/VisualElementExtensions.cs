using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers.Extensions
{
	public static class VisualElementExtensions
	{
		/// <summary>
		/// Sets the opacity at once with no animation; length and easing have no effect, and the
		/// returned task completes with true.
		/// </summary>
		public static Task<bool> ProxyFadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) {
			view.Opacity = opacity;
			return Task.Run(() => true);
		}

		public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null) {
			// t runs from 0 to 1; at t = 0.5, red going from 0 to 1 gives 0.5. Alpha is blended
			// like the other channels.
			Func<double, Color> transform = (t) =>
					   Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
									  fromColor.G + t * (toColor.G - fromColor.G),
									  fromColor.B + t * (toColor.B - fromColor.B),
									  fromColor.A + t * (toColor.A - fromColor.A));
			return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
		}

		public static void CancelAnimation(this VisualElement self) {
			// Uses the same "ColorTo" name that ColorTo registers, so it stops only that
			// animation.
			self.AbortAnimation("ColorTo");
		}

		static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action <Color> callback, uint length, Easing easing) {
			easing = easing ?? Easing.Linear;
			var taskCompletionSource = new TaskCompletionSource<bool>();

			// Ticks every 16 ms; the task's result is Animate's finished flag, which is true when
			// the animation was aborted.
			element.Animate(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
			return taskCompletionSource.Task;
		}
	}
}
