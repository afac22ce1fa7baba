/*
 * Shows one entry of a settings menu as a tappable button; tapping it builds a new panel from the
 * supplied factory and pushes a page that hosts it. The short constructor chains to the full one
 * with no icon, an empty automation id, no translator and scrolling enabled. The button's text
 * colour, font size and optional day/night icon come from bindings with no explicit source, so
 * they resolve against the inherited binding context.
 */
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;
using Zennetia.Navigation.Commands.TelematicsSettingCommands;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Maneuvers;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Services.Interfaces;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Views;
using System;
using LanguageExt;
using Zennetia.Navigation.Types;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Settings
{
	internal class SettingSection : ContentView
	{
		readonly SettingsViewModel _viewModel;
		ITranslator _translator;
		readonly string _title;
		/// <summary>
		/// Invoked on every click, so each pushed page receives a new panel instance.
		/// </summary>
		readonly Func<SettingsPanel> _panelFactory;
	    readonly bool _isScrollable;

        public SettingSection(string title, SettingsViewModel viewModel, Func<SettingsPanel> panelFactory)
            : this(null, title,viewModel, panelFactory, string.Empty, null,true)
		{
        }

        public SettingSection
        (
            string           icon, 
            string           title, 
            SettingsViewModel viewModel,
            Func<SettingsPanel> panelFactory,
            string           automationId,
			ITranslator      translator = null,
			bool             isScrollable = true
        )
        {
            _translator = translator;
			_viewModel = viewModel;
			_title = title;
			_panelFactory = panelFactory;
			_isScrollable = isScrollable;

	        var button = new MenuButton(automationId)
	        {
		        VerticalOptions = LayoutOptions.CenterAndExpand,
		        TextAlignment = TextAlignment.Start,
		        Margin = new Thickness(10,0,0,10),
		        HeightRequest = 40
	        };

	        button.OnMenuButtonTapped += OnClick;

	        button.BindText(_title);

            // The icon binding is added only for a non-blank icon name; the image name is
            // re-evaluated whenever CurrentPalette.Mode changes, and the converter receives the
            // icon name through a closure.
            if (!string.IsNullOrWhiteSpace(icon))
            {
                button.SetBinding(MenuButton.ImageNameProperty, new Binding("CurrentPalette.Mode", BindingMode.OneWay,
                    new DayNightIconFileNameConverter(() => icon)));
            }

            // The converter ignores the bound value and always recomputes the content-row font
            // size, so any change of InvalidateFlipSignal only acts as a trigger to refresh the
            // size.
            button.SetBinding(MenuButton.FontSizeProperty,
                new Binding("InvalidateFlipSignal", BindingMode.Default,
                    new GenericFunctionConverter(_ => UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow,
                        true))));

	        button.SetBinding(MenuButton.TextColorProperty,   "CurrentPalette.MenuText");

            // These assignments run after the object initializer, so the scaled size replaces the
            // HeightRequest of 40 set above.
            var imageSize = UISizeManager.ScaledY(35);
            button.ImageWidthDp = imageSize;
            button.ImageHeightDp = imageSize;
            button.HeightRequest = imageSize;

            Content = button;
		}

		public void OnClick()
		{
			// The view model, title and scroll flag captured at construction are handed to the
			// page together with the freshly built panel.
			App.PushPage(new SectionPage(_viewModel, _title, _panelFactory.Invoke(),_isScrollable));
		}
	}
}
