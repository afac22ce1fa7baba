/*
 * Shows a tappable row with an enum value's description beside a tick badge that is filled only
 * while the row is selected. A tap on the row or on the badge marks it selected and then raises
 * OnClick with the row itself. Nothing here ever sets Selected back to false, so deselecting other
 * rows is up to the listener. Changing Value or Selected re-renders the text and tick through
 * UpdateDisplay, and both colours follow the view model's current palette through bindings.
 */
using System;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
	/// <summary>
	/// The generic constraint also admits structs such as int or double, so the constructor adds a
	/// runtime check that T is an enum.
	/// </summary>
	internal class Selectable<T> : ContentView where T : struct, IComparable, IConvertible, IFormattable
	{
		public delegate void SelectedDelegate(Selectable<T> sender);

		public event SelectedDelegate OnClick;

		private T _value;
		private bool _selected;
		private Label _label;
        private Views.BadgeButton _image;

		public T Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
				UpdateDisplay();
			}
		}

		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				_selected = value;
				UpdateDisplay();
			}
		}

		public Selectable(BaseViewModel viewModel, T value, string automationId = "")
		{
			// For example, Selectable<int> passes the constraint but throws here.
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException("T must be an enumerated type.");
			}

			_label = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
			};

			if (!string.IsNullOrWhiteSpace(automationId))
			{
				_label.AutomationId = automationId;
			}

			_label.BindingContext = viewModel;
			_label.SetBinding(Label.TextColorProperty, nameof(viewModel.CurrentPalette) + "." + nameof(IColorScheme.DarkText));

			_image = new Views.BadgeButton(Views.BadgeButton.Tick, null, null, double.MaxValue, UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading))
			{
				Command = new Command(HandleClick),
			};
			_image.BindingContext = viewModel;
			_image.SetBinding(
				Views.BadgeButton.TextColorProperty,
				nameof(viewModel.CurrentPalette) + "." + nameof(IColorScheme.DarkText)
			);

			var pad = UISizeManager.ScaledX(30);
			// UpdateDisplay writes to both _label and _image, so Value can only be assigned after
			// both controls exist.
			Value = value;

			Content = new StackLayout
			{
				BindingContext = ColorPalette.CurrentPalette,
				Orientation = StackOrientation.Horizontal,
				Spacing = pad,
				Children =
				{
					_image,
					_label,
				},
			};

			GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(HandleClick),
			});

			UpdateDisplay();
		}

		private void HandleClick()
		{
			// Selected is set before the event fires, so handlers already see the tick on this
			// row.
			Selected = true;
			OnClick?.Invoke(this);
		}

		private void UpdateDisplay()
		{
			// The label shows the description EnumHelper gives for the value, not the raw enum
			// name.
			UIHelper.BindText(_label, EnumHelper.GetDescription(Value, true));

			if (Selected)
			{
				_image.Text = Views.BadgeButton.Tick.ToString();
			}
			else
			{
				_image.Text = string.Empty;
			}
		}
	}
}
