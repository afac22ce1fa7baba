/*
 * Builds the panel where a user explains why a route was bad. It shows a bold question, two
 * checkboxes bound two-way to BadRoute and BadDestination, an optional message editor bound to
 * RouteFeedbackMessage, and a row with cancel and submit buttons. All bindings use relative paths,
 * so they resolve against the view model passed to the constructor; this includes the
 * CurrentPalette color paths. The whole panel shows or hides with NegativeRouteFeedbackIsVisible.
 * When the editor gains focus, it is passed to a callback supplied by the caller.
 */
using System;
using UnitsNet.Units;
using Xamarin.Forms;
using Zennetia.Navigation.Styles;
using UnitsNet;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Helpers.Mixpanel;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Converters;
using Zennetia.Navigation.Colors;

namespace Zennetia.Navigation.Views
{
	public class NegativeFeedbackView : Grid
	{
		/// <summary>
		/// The view model becomes the binding context, and the callback receives the message editor
		/// each time that editor gains focus.
		/// </summary>
		public NegativeFeedbackView(NegativeRouteFeedbackViewModel viewModel, Action<CustomEditor> getFullSrceenTextEditor)
		{
			BindingContext = viewModel;
			// The panel background takes the palette's light background through the same
			// ColorConverter arguments used on both buttons.
			this.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.LightBackground)}", converter: new ColorConverter(1, -0.1));
			Padding = new Thickness(9d, 4.5, 9d, 9d);
			RowSpacing = 4.5;
			// Children are built after BindingContext is set, so the children inherit the view
			// model as their binding source.
			CreateChildViews(getFullSrceenTextEditor);
		}

		private void CreateChildViews(Action<CustomEditor> getFullSrceenTextEditor)
		{
#pragma warning disable 0618
			// Twice the small-button font size, e.g. font 14 gives a 28-unit row. This height is
			// used by the button row.
			var height = (UISizeManager.GetFontSize(UISizeManager.FontSizeIds.SmallButton, false) * 2.0);

			// Rows from top to bottom: question, reasons, message editor (the star row takes any
			// leftover height), thin divider, and the fixed-height button row.
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
				new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
				new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
				new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
				new RowDefinition {Height = new GridLength(height)},
			};

			// There are two equal columns, and every child except the divider spans both of them.
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// This font size is used only for the question label.
			var smallMeduim = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.SmallMedium, false);
			var messageQuestionLabel = new Label
			{
				Style = Helpers.StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label),
				FontSize = smallMeduim,
				VerticalTextAlignment = Xamarin.Forms.TextAlignment.Start,
				MaxLines = 1,
			};

			// BindText sets the label text from this key through a helper.
			messageQuestionLabel.BindText("feedback/route/why");
			messageQuestionLabel.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");

			// The small font size sets the font of both buttons and the editor, and also each
			// button's horizontal padding. For example, size 12 gives 12-unit padding on the left
			// and right.
			var xcmlAppearance = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Small, false);
			var submitButton = new Button
			{
				FontSize = xcmlAppearance,
				Padding = new Thickness(xcmlAppearance, 0d),
				HorizontalOptions = LayoutOptions.Center
			};
			submitButton.BindText("word/pascal/submit");
			submitButton.SetBinding(Button.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.NavigationBarForeground)}");
			submitButton.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.NavigationBarBackground)}", converter: new ColorConverter(1, -0.1));
			// The command is looked up by name on the view model, so renaming SendFeedbackCommand
			// there breaks this binding without a compile error.
			submitButton.SetBinding(Button.CommandProperty, "SendFeedbackCommand");
			// AutomationId values give UI tests a stable handle for each control.
			submitButton.AutomationId = "RouteFeedback.ButtonSubmitNegativeFeedback";

			var cancelButton = new Button
			{
				FontSize = xcmlAppearance,
				Padding = new Thickness(xcmlAppearance, 0d),
				HorizontalOptions = LayoutOptions.Center
			};
			cancelButton.BindText("word/pascal/cancel");
			cancelButton.SetBinding(Button.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.NavigationBarForeground)}");
			cancelButton.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.NavigationBarBackground)}", converter: new ColorConverter(1, -0.1));
			cancelButton.SetBinding(Button.CommandProperty, "CancelFeedbackCommand");
			cancelButton.AutomationId = "RouteFeedback.ButtonCancelNegativeFeedback";
			// This binding is on the panel itself, not on a child, so the view model's flag shows
			// or hides the whole form.
			this.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(NegativeRouteFeedbackViewModel.NegativeRouteFeedbackIsVisible)}");

			var badRouteOption = new CheckBox()
			{
				Padding = new Thickness(4.5, 2.25)
			};
			// The tick part follows the palette's theme color, while the label, box and fill parts
			// follow the dark text color.
			badRouteOption.MessageLabel.VerticalOptions = LayoutOptions.Center;
			badRouteOption.MessageLabel.BindText("feedback/route/check/bad_route");
			badRouteOption.MessageLabel.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			badRouteOption.Box.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			badRouteOption.Fill.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			badRouteOption.Check.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.ThemeColor)}");
			// TwoWay lets a tap on the checkbox write BadRoute back to the view model, and lets
			// changes in the view model update the box.
			badRouteOption.SetBinding(CheckBox.IsCheckedProperty, nameof(ViewModels.NegativeRouteFeedbackViewModel.BadRoute), mode: BindingMode.TwoWay);
			badRouteOption.AutomationId = "RouteFeedback.CheckboxBadRoute";

			var badDestinationOption = new CheckBox()
			{
				Padding = new Thickness(4.5, 2.25)
			};
			badDestinationOption.MessageLabel.VerticalOptions = LayoutOptions.Center;
			badDestinationOption.MessageLabel.BindText("feedback/route/check/bad_destination");
			badDestinationOption.MessageLabel.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			badDestinationOption.Box.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			badDestinationOption.Fill.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			badDestinationOption.Check.SetBinding(Label.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.ThemeColor)}");
			// Same setup as the first option, bound to BadDestination instead.
			badDestinationOption.SetBinding(CheckBox.IsCheckedProperty, nameof(ViewModels.NegativeRouteFeedbackViewModel.BadDestination), mode: BindingMode.TwoWay);
			badDestinationOption.AutomationId = "RouteFeedback.CheckboxBadDestination";

			var messageEntry = new CustomEditor()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// The lambda captures this editor, so the callback always receives this instance,
			// whichever control raised the event.
			messageEntry.Focused += (s, e) => getFullSrceenTextEditor.Invoke(messageEntry);
			messageEntry.BindCustomPlaceholderText("feedback/entry/general_optional");
			messageEntry.SetBinding(CustomEditor.CustomPlaceholderColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DisabledTextOnLightBackground)}");
			// The binding uses Editor's default mode, which is two-way in Xamarin.Forms, so typed
			// text flows back to RouteFeedbackMessage.
			messageEntry.SetBinding(Editor.TextProperty, nameof(NegativeRouteFeedbackViewModel.RouteFeedbackMessage));
			messageEntry.FontSize = xcmlAppearance;
			messageEntry.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.LightBackground)}");
			messageEntry.SetBinding(Editor.TextColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			messageEntry.SetBinding(Editor.PlaceholderColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.DarkText)}");
			messageEntry.AutomationId = "RouteFeedback.EditorNegativeFeedbackMessage";
			// This sets a minimum of about four lines, e.g. font 14 gives a 56-unit request.
			// FillAndExpand still lets the editor grow within the star row.
			messageEntry.HeightRequest = messageEntry.FontSize * 4;
			// The silver background shows through the 0.7 padding, which draws a thin frame around
			// the editor.
			var messageLayout = new StackLayout { Padding = new Thickness(0.7), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};
			messageLayout.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.Silver)}");
			messageLayout.Children.Add(messageEntry);

			var topBorder = new BoxView() {HeightRequest = 0.7};
			topBorder.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.Silver)}");

			var middleBorder = new BoxView() {HeightRequest = 0.7};
			middleBorder.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.Silver)}");

			var bottomBorder = new BoxView() {HeightRequest = 0.7};
			bottomBorder.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.Silver)}");

			// This divider is thinner than the three lines in the reasons stack, and it is placed
			// in row 3, above the buttons.
			var betweenOptionsBorder = new BoxView() {HeightRequest = 0.175};
			betweenOptionsBorder.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.Silver)}");

			// The stack puts silver lines above, between and below the two options.
			var reasonsLayout = new StackLayout
			{
				Spacing = 2.25,
				Children =
				{
					topBorder,
					badRouteOption,
					middleBorder,
					badDestinationOption,
					bottomBorder
				}
			};
			reasonsLayout.SetBinding(VisualElement.BackgroundColorProperty, $"{nameof(App.CurrentPalette)}.{nameof(Palette.LightBackground)}");
			// The Add overload takes the column first and then the row.
			Children.Add(messageQuestionLabel,0,0);
			Grid.SetColumnSpan(messageQuestionLabel, 2);
			Children.Add(reasonsLayout, 0, 1);
			Grid.SetColumnSpan(reasonsLayout, 2);
			Children.Add(messageLayout, 0, 2);
			Grid.SetColumnSpan(messageLayout, 2);
			Children.Add(betweenOptionsBorder, 0, 3);

			// The inner grid has auto, star and auto columns. The auto columns size to their
			// buttons, and the star column pushes the buttons to opposite edges.
			var buttonsLayout = new Grid()
			{
				BackgroundColor = Color.Transparent,
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition{Height = new GridLength(height)}
				},
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)},
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)}
				}
			};

			// Submit goes in the right column and cancel in the left column.
			buttonsLayout.Children.Add(submitButton, 2, 0);
			buttonsLayout.Children.Add(cancelButton, 0, 0);
			// The button grid fills row 4, whose height matches the inner grid's single fixed row.
			Children.Add(buttonsLayout, 0, 4);
			Grid.SetColumnSpan(buttonsLayout, 2);
#pragma warning restore 0618
		}
	}
}
