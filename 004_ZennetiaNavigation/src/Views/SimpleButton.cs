/*
 * A tappable text button built as a Frame that hosts one centred Label inside a StackLayout. The
 * constructor sets the frame's shape and layout, connects a tap recogniser to the Tapped event,
 * then calls BuildUI, which creates the label and binds its text, colour, size and font to this
 * control's bindable properties. A change to IsEnabled goes through OnPropertyChanged to
 * UpdateColor. UpdateColor switches the label colour between TextColor and DisabledTextColor and
 * binds the frame background to one of two palette paths resolved against the BindingContext.
 */
using System;
using Zennetia.Navigation.Constants;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class SimpleButton : Frame
    {
        /// <summary>
        /// Holds a binding path, not a colour: UpdateColor binds BackgroundColor to this path
        /// against the inherited BindingContext, so a context exposing
        /// CurrentPalette.ButtonBackgroundPureBlack supplies the enabled background.
        /// </summary>
        public string BackgroundColorWhenEnabled { get; set; } = "CurrentPalette.ButtonBackgroundPureBlack";
        public string BackgroundColorWhenDisabled { get; set; } = "CurrentPalette.ButtonBackgroundDisabled";
        public int ButtonCornerRadius { get; set; } = 5;
        public SimpleButton()
        {
            // ButtonCornerRadius is read only once, here, after its initializer has run, so the
            // frame gets 5; assigning ButtonCornerRadius later does not change CornerRadius.
            CornerRadius = ButtonCornerRadius;
            HasShadow = false;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Padding = 10;

            // The command forwards every tap to Tapped, which starts with an empty handler, so
            // raising it with no subscribers never invokes a null delegate.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Tapped();
                })
            });
            // BuildUI creates _labelMenuItem, which AutomationId and UpdateColor both dereference,
            // so neither works until this call has run.
            BuildUI();
        }

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SimpleButton), UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow, true), BindingMode.OneWay);

        public static readonly BindableProperty FontFamilyProperty =
           BindableProperty.Create(
               nameof(FontFamily),
               typeof(string),
               typeof(SimpleButton),
               "SourceSansPro-Regular",
               BindingMode.OneWay);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SimpleButton), null, BindingMode.OneWay);

        public static readonly BindableProperty DisabledTextColorProperty =
            BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(SimpleButton), null, BindingMode.OneWay);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SimpleButton), string.Empty, BindingMode.OneWay);

        public event Action Tapped = () => { };

        Label _labelMenuItem;

        /// <summary>
        /// Reads and writes the inner label's AutomationId rather than the frame's own.
        /// </summary>
        public string AutomationId
        {
            get { return _labelMenuItem.AutomationId; }
            set { _labelMenuItem.AutomationId = value; }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color DisabledTextColor
        {
            get { return (Color)GetValue(DisabledTextColorProperty); }
            set { SetValue(DisabledTextColorProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Only IsEnabled changes trigger a recolour, and every property change still reaches the
        /// base implementation afterwards.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if(propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateColor();
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Each call replaces the label's existing TextColor binding and the frame's
        /// BackgroundColor binding, so calling it repeatedly leaves exactly one binding of each.
        /// The background binding has no source, so it resolves against BindingContext.
        /// </summary>
        public void UpdateColor()
        {
            if (IsEnabled)
            {
                _labelMenuItem.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
                SetBinding(BackgroundColorProperty, new Binding(BackgroundColorWhenEnabled));
            }
            else
            {
                _labelMenuItem.SetBinding(Label.TextColorProperty, new Binding(nameof(DisabledTextColor), source: this));
                SetBinding(BackgroundColorProperty, new Binding(BackgroundColorWhenDisabled));
            }
        }

        public void BuildUI()
        {
            _labelMenuItem = new Label()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ExtraLarge, true),                
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.WordWrap
            };
            
            _labelMenuItem.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            _labelMenuItem.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            // This binding replaces the ExtraLarge size set in the initializer, so the label shows
            // FontSize, which defaults to the ContentRow size.
            _labelMenuItem.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            _labelMenuItem.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));

            var stackLayout = new StackLayout();
            stackLayout.Children.Add(_labelMenuItem);
            Content = stackLayout;
        }
    }
}
