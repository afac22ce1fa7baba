using System;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    /// An entry of a menu: an icon and a text in one row; a tap anywhere on it raises
    /// OnMenuButtonTapped.
    /// </summary>
    public class MenuButton : ContentView
    {
        /// <summary>
        /// Each callback pushes the new value into the label or image. Xamarin.Forms runs it only
        /// on a change, so a default here (16, Default) stays in this property and reaches the
        /// child only once another value is set.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuButton), string.Empty,
                                    propertyChanged: (b, o, n) => ((MenuButton)b)._label.Text = (string)n);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MenuButton), 16.0,
                                    propertyChanged: (b, o, n) => ((MenuButton)b)._label.FontSize = (double)n);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(MenuButton), Color.Default,
                                    propertyChanged: (b, o, n) => ((MenuButton)b)._label.TextColor = (Color)n);

        /// <summary>
        /// A null name clears the image; any other name is loaded as a local file.
        /// </summary>
        public static readonly BindableProperty ImageNameProperty =
            BindableProperty.Create(nameof(ImageName), typeof(string), typeof(MenuButton), null,
                                    propertyChanged: (b, o, n) => ((MenuButton)b)._image.Source = n == null ? null : ImageSource.FromFile((string)n));

        readonly Label _label = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly Image _image = new Image { VerticalOptions = LayoutOptions.Center };

        public event Action OnMenuButtonTapped;

        public MenuButton(string automationId)
        {
            AutomationId = automationId;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _image, _label } };
            // The recognizer sits on the whole view, so taps on the image, the label or the gap
            // between them all count; with no handler a tap does nothing.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnMenuButtonTapped?.Invoke()) });
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public string ImageName
        {
            get => (string)GetValue(ImageNameProperty);
            set => SetValue(ImageNameProperty, value);
        }

        /// <summary>
        /// Not bindable: these write straight through to the children and cannot be bound or
        /// styled.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get => _label.HorizontalTextAlignment;
            set => _label.HorizontalTextAlignment = value;
        }

        public double ImageWidthDp
        {
            get => _image.WidthRequest;
            set => _image.WidthRequest = value;
        }

        public double ImageHeightDp
        {
            get => _image.HeightRequest;
            set => _image.HeightRequest = value;
        }
    }
}
