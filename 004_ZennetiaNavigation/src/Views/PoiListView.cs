/*
 * Builds a card listing points of interest. The card has a header with a result count and a close
 * button, a scrolling column of PoiListItem rows separated by thin rules, and a fading strip below
 * the rows. The constructor stores the list, location, preference service and translator, then
 * builds the UI. Every size change rebuilds the whole card from the same stored list. Row
 * selections are forwarded through OnPoiSelected and the close button raises OnClose, while the
 * strip's opacity is recomputed on scroll-view resize and on scroll to hint that more rows lie
 * below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.Controls.Views;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.PoiSearch;
using Zennetia.Navigation.Util;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
	public class PoiListView : ContentView
	{
		List<NavPoi> _navPoiList;
		LatLon _currentLocation;
		IPreferenceService _preferenceService;
		readonly ITranslator _translator;

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscribers does not
		/// throw.
		/// </summary>
		public event Action OnTapped = () => { };
		public event Action<NavPoi> OnPoiSelected = (NavPoi NavPoi) => { };
		public event Action OnClose = () => { };
		/// <summary>
		/// Captured once at construction; a later rebuild renders the stored list as it is then,
		/// but this count is not updated.
		/// </summary>
		public readonly int PoiCount;

		Frame _blur;
		readonly double _bottomBlurOpacity = 0.8;

		public PoiListView(List<NavPoi> navPoiList, LatLon currentLocation, IPreferenceService preferenceService, ITranslator translator)
		{
			_navPoiList = navPoiList;
			_currentLocation = currentLocation;
			_preferenceService = preferenceService;
			_translator = translator;
			PoiCount = _navPoiList.Count;
			// Dispose detaches this handler; until then every size change replaces Content with a
			// fresh tree.
			SizeChanged += Resize;

			Content = CreateUI();

			// With cascading off, the view itself ignores touches while its rows and buttons still
			// receive them.
			CascadeInputTransparent = false;
			InputTransparent = true;

			VerticalOptions = LayoutOptions.End;
		}

		public double ScrollViewCellSize { get; private set; }

		public void Dispose()
		{
			SizeChanged -= Resize;
		}

		/// <summary>
		/// Each rebuild creates new rows, a new _blur and new scroll handlers, dropping the
		/// previous ones.
		/// </summary>
		private void Resize(object sender, EventArgs args)
		{
			Content = CreateUI();
		}

		View CreateUI()
		{
			var poiListView = new Grid
			{
				VerticalOptions = LayoutOptions.End,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				}
			};

			var closeButton = new BadgeButton(BadgeButton.Cross, null, null, double.MaxValue, double.MaxValue)
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Command = new Command(() =>
				{
					OnClose();
				}),
				AutomationId = "PoiListView.CloseButton",
				Scale = 0.85
			};
			closeButton.SetBinding(BadgeButton.TextColorProperty, "CurrentPalette.DarkText");

			// For example, three POIs give "3 " followed by the translated results phrase.
			var resultsText = string.Format("{0} {1}", _navPoiList.Count, _translator.Translate("phrase/results"));

			var titleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				Text = resultsText,
				FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.SmallMedium) + 2,
				Style = StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label),
				AutomationId = "PoiListView.PoiListTitle",
				Margin = new Thickness(BadgeButton.DefaultFontSize / 2, 0, 0, 0),
				VerticalTextAlignment = TextAlignment.End,
			};
			titleLabel.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");

			var titleHolder = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 0,
				Spacing = 1,
				VerticalOptions = LayoutOptions.Fill,
				Children =
				{
					titleLabel,
					closeButton,
				}
			};

			poiListView.Children.Add(titleHolder, 0, 0);

			var poiListViewHolder = new StackLayout
			{
				Padding = new Thickness(0, 0, 5, 0),
				Spacing = 1
			};

			var counter = 0;
			foreach (var navPoi in _navPoiList)
			{
				var poiListItem = new PoiListItem(navPoi, _currentLocation, _preferenceService);
				poiListItem.OnPoiSelected += NavigateToPoi;
				poiListViewHolder.Children.Add(poiListItem);

				// Only add a separator between items
				if (counter++ < _navPoiList.Count - 1)
				{
					poiListViewHolder.Children.Add(new Rule(Rule.RuleOrientation.Horizontal, 0.5, Color.LightGray) { HeightRequest = 0.5 });
				}
			}

			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.Start,
				Content = poiListViewHolder,
				VerticalScrollBarVisibility = ScrollBarVisibility.Always,
				Margin = new Thickness(0, 0, 0, 0)
			};

			titleHolder.HeightRequest = BadgeButton.DefaultSize;

			var fadeDistance = UISizeManager.ScaledX(6);

			// The strip has a negative top margin of eight fade distances that pulls it up over
			// the bottom of the scroll view. Being input-transparent, it lets taps reach the rows
			// beneath it.
			_blur = new Frame
			{
				CornerRadius = 0,
				HasShadow = false,
				HeightRequest = fadeDistance * 4,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Opacity = 1,
				InputTransparent = true,
				Margin = new Thickness(fadeDistance, -fadeDistance * 8, 0, -fadeDistance), // fudging margins a little to make it look nicer
			};

			_blur.SetBinding(BackgroundColorProperty, "CurrentPalette.LightBackground");

			scrollView.SizeChanged += (s, e) =>
			{
				var size = scrollView.ContentSize;
				var scrollHeight = scrollView.ContentSize.Height;
				var buttonHeight = BadgeButton.DefaultSize;

				// The strip shows only when content exceeds the viewport by more than one button
				// size. For example, if DefaultSize were 40, content 500 against a viewport of 400
				// gives 500 > 440, so it shows.
				if (scrollHeight > scrollView.Height + buttonHeight)
				{
					_blur.Opacity = _bottomBlurOpacity;
				}
				else
				{
					_blur.Opacity = 0;
				}
			};

			scrollView.Scrolled += (s, e) =>
			{
				var size = scrollView.ContentSize;
				var scrollHeight = scrollView.ContentSize.Height;

				// The strip is hidden once the viewport's bottom is within 5 units of the content
				// end. For example, ScrollY 95 + height 400 + 5 = 500 >= 500 hides it.
				if (e.ScrollY + scrollView.Height + 5 >= scrollHeight)
				{
					_blur.Opacity = 0;
				}
				else
				{
					_blur.Opacity = _bottomBlurOpacity;
				}
			};

			// Header, scroll view and strip stack vertically inside a shadowed frame. The palette
			// bindings resolve against the inherited BindingContext, so theme changes update
			// colors without a rebuild.
			var card = new Frame
			{
				Padding = 2,
				CornerRadius = 0,
				BorderColor = Color.LightGray,
				HasShadow = true,
				Content = new StackLayout
				{
					Children = { poiListView, scrollView, _blur },
				},
				VerticalOptions = LayoutOptions.End
			};

			card.SetBinding(BackgroundColorProperty, "CurrentPalette.LightBackground");

			return card;
		}

		/// <summary>
		/// Every row's selection is relayed unchanged to this view's subscribers.
		/// </summary>
		private void NavigateToPoi(NavPoi navPoi)
		{
			OnPoiSelected(navPoi);
		}
	}
}
