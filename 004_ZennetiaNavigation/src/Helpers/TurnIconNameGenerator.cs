/*
 * Turns navigation movement events and directions into TurnIconName values, which hold dark and
 * light embedded-resource names for a turn icon. The Generate overloads resolve to a direction's
 * TurnType and return null when there is no event or no turn type. The protected GetImageId
 * helpers map a Movement to an image name through MovementCategorizer and treat "container" as no
 * image. TurnIconName chooses its variant from the foreground color's luminosity.
 */
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Guidance;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
	public class TurnIconNameGenerator
	{
		public virtual TurnIconName Generate(INavMovementEvent movementEvt)
		{
			if (movementEvt != null)
			{
				return Generate(movementEvt.Direction);
			}
			return null;
		}

		public virtual TurnIconName Generate(NavDirection direction)
		{
			var validTurnType = direction.TurnType;
			if (validTurnType != null)
			{
				return new TurnIconName(validTurnType);
			}
			return null;
		}

		public virtual TurnIconName Generate(NavMovementEvent navEvent)
		{
			return Generate(navEvent.Direction);
		}

		protected virtual string GetImageId(Direction direction)
		{
			if (direction is Movement move)
			{
				// Only Movement directions are wrapped in a NavigationEvent; other directions
				// yield null.
				return GetImageId(new NavigationEvent(move, null));
			}

			return null;
		}

		protected virtual string GetImageId(NavigationEvent navEvent)
		{
			if (navEvent != null)
			{
				var name = new MovementCategorizer().GetImageName(navEvent);
				if (name != "container")
				{
					return name;
				}
			}
			return null;
		}

		public class TurnIconName
		{
			public string DarkName { get; private set; }
			public string LightName { get; private set; }

			public TurnIconName(string imageId)
			{
				// Example: image id "left" gives "Zennetia.Navigation.turn_left_dark.png".
				DarkName = "Zennetia.Navigation.turn_" + imageId + "_dark.png"; // FFImageLoading uses a '.' instead of a '/' for folders in a resource
				LightName = "Zennetia.Navigation.turn_" + imageId + "_light.png";
			}

			public string GetNameForForeground(Color foreground)
			{
				// Dark foregrounds, such as black text with luminosity 0, get the dark icon;
				// luminosity 0.5 and above gets the light one.
				return foreground.Luminosity < 0.5 ? DarkName : LightName;
			}
		}
	}
}
