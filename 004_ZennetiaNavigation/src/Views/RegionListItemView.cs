/*
 * Renders one tappable row of a region list: a bound description on the left and a bound data-size
 * summary on the right, each in a stack whose tap raises OnSelected with the row's view model. The
 * constructor makes the view model the BindingContext and builds the UI once. The labels then
 * follow the view model through property-name bindings rather than copied values. Badge sizes come
 * from scaled platform-specific values, with Android values and a log line used for any other
 * platform.
 */
namespace Zennetia.Navigation.Views
{
	using System;
	using Colors;
	using Helpers;
	using Ui.Views;
	using ViewModels;
	using Xamarin.Forms;
	using Util;
	using Logging;

	public class RegionListItemView : BaseContentView
	{
		private RegionViewModel _viewModel;
		private BadgeButton _iconExclamation;
		private readonly IPlatform _platform;
		private readonly IInvoker _uiThreadInvoker;

		public RegionViewModel ReturnRegionViewModel()
		{
			return _viewModel;
		}

		/// <summary>
		/// iOS uses a scaled 30 and Android a scaled 55; an unrecognized platform is logged and
		/// gets 55.
		/// </summary>
		private double StatusIconSize
		{
			get
			{
				switch (Device.RuntimePlatform)
				{
					case Device.iOS:
						return UISizeManager.ScaledY(30);
					case Device.Android:
						return UISizeManager.ScaledY(55);
				}

				Logger.Log("Unrecognized platform '" + Device.RuntimePlatform + "'.");
				return UISizeManager.ScaledY(55);
			}
		}

		/// <summary>
		/// Mirrors StatusIconSize: 25 on iOS, 30 on Android, and 30 after logging for any other
		/// platform.
		/// </summary>
		private double StatusIconFontSize
		{
			get
			{
				switch (Device.RuntimePlatform)
				{
					case Device.iOS:
						return UISizeManager.ScaledY(25);
					case Device.Android:
						return UISizeManager.ScaledY(30);
				}

				Logger.Log("Unrecognized platform '" + Device.RuntimePlatform + "'.");
				return UISizeManager.ScaledY(30);
			}
		}

		/// <summary>
		/// This is a public field rather than an event, so assigning to it replaces any earlier
		/// handler. The default no-op makes taps harmless when nothing is set.
		/// </summary>
		public Action<RegionViewModel> OnSelected = (b) => { };

		public RegionListItemView(RegionViewModel viewModel, IInvoker uiThreadInvoker, IPlatform platform)
		{
			_platform = platform;
			_uiThreadInvoker = uiThreadInvoker;
			// Both assignments must precede BuildUI, because the bindings resolve against
			// BindingContext and CreateDescription reads _viewModel.Description directly.
			BindingContext = _viewModel = viewModel;

			BuildUI(viewModel);
		}

		public override void RemoveBinding()
		{
			base.RemoveBinding();
		}

		private void BuildUI(RegionViewModel viewModel)
		{
			var description = CreateDescription();

			_iconExclamation = CreateButton(BadgeButton.Exclamation, () =>
			{
				OnSelected(_viewModel);
			});

			_iconExclamation.TextColor = ColorPalette.CurrentPalette.Orange;

			var dataInfoSummary = CreateDataSizeInfo();

			// The star widths split space 2:1, so a 300-unit-wide grid gives roughly 200 to the
			// description and 100 to the summary. The single row is fixed at three times the
			// subheading font size.
			var grid = new Grid
			{
				ColumnSpacing = 0,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading) * 3, GridUnitType.Absolute) }
				}
			};

			// The recognizer sits on the outer stack, so a tap anywhere in the left cell selects
			// the region, not only on the text.
			grid.Children.Add(new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(UISizeManager.ScaledX(5), 0),
				Spacing = 0,
				Children =
				{
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children =
						{
							description,
						}
					}
				},
				GestureRecognizers =
								{
									new TapGestureRecognizer
									{
										Command = new Command(() =>
											{
												OnSelected(_viewModel);
											})
									},
								}
			}, 0, 0);
			// The right cell behaves the same way but pushes its summary to the end edge.
			grid.Children.Add(new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(UISizeManager.ScaledX(5), 0),
				Spacing = 0,
				Children =
				{
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.EndAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children =
						{
							dataInfoSummary
						}
					}
				},
				GestureRecognizers =
								{
									new TapGestureRecognizer
									{
										Command = new Command(() =>
											{
												OnSelected(_viewModel);
											})
									},
								}
			}, 1, 0);

			var regionStackLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(UISizeManager.ScaledX(5), 0),
				Spacing = UISizeManager.ScaledY(2),
				Orientation = StackOrientation.Vertical,
				Children = { grid }
			};

			regionStackLayout.SetBinding(BackgroundColorProperty, "CurrentPalette.LightBackground");
			Content = regionStackLayout;
		}

		private View CreateDescription()
		{
			var lblStatus = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			lblStatus.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
			// Text tracks the view model through the named property, but the AutomationId takes
			// Description once at build time and does not follow later changes.
			lblStatus.SetBinding(Label.TextProperty, RegionViewModel.DescriptionPropertyName);
			lblStatus.AutomationId = "MapRegionPage.Item." + _viewModel.Description;
			return lblStatus;
		}

		private View CreateDataSizeInfo()
		{
			var lblStatus = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading)
			};
			lblStatus.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
			// The summary text updates whenever the view model raises a change for the named
			// property.
			lblStatus.SetBinding(Label.TextProperty, RegionViewModel.DataInfoSummaryPropertyName);
			return lblStatus;
		}

		private BadgeButton CreateButton(BadgeButton.BadgeButtonGlyph icon, Action action)
		{
			// The action is null-checked inside the command, so passing null yields a button that
			// does nothing when pressed.
			var badgeButton = new BadgeButton(icon, null, null, StatusIconSize, StatusIconFontSize)
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = Color.Transparent,
				Command = new Command(() =>
				{
					if (action != null)
					{
						action();
					}
				})
			};

			badgeButton.SetBinding(BadgeButton.TextColorProperty, "CurrentPalette.DarkText");
			return badgeButton;
		}
	}
}
