using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    /// A round button showing one icon glyph of the app's icon font.
    /// </summary>
    public class BadgeButton : Button
    {
        /// <summary>An icon: its character in the icon font.</summary>
        public sealed class BadgeButtonGlyph
        {
            /// <summary>
            /// A glyph built from its character alone gets the icon font.
            /// </summary>
            public BadgeButtonGlyph(string text, string fontFamily = IconFont)
            {
                Text = text;
                FontFamily = fontFamily;
            }

            public string Text { get; }

            public string FontFamily { get; }

            /// <summary>
            /// The same string as Text, under a second name.
            /// </summary>
            public string Glyph => Text;

            public override string ToString() => Text;
        }

        /// <summary>
        /// The family every glyph gets unless another one is passed.
        /// </summary>
        const string IconFont = "fontawesome";

        public const double DefaultSize = 44;
        public const double DefaultFontSize = 24;

        /// <summary>
        /// Empty text: a button with no icon.
        /// </summary>
        public static readonly BadgeButtonGlyph None = new BadgeButtonGlyph(string.Empty);
        public static readonly BadgeButtonGlyph BackArrow = new BadgeButtonGlyph("\uF060");
        public static readonly BadgeButtonGlyph Tick = new BadgeButtonGlyph("\uF00C");
        public static readonly BadgeButtonGlyph Cross = new BadgeButtonGlyph("\uF00D");
        public static readonly BadgeButtonGlyph Plus = new BadgeButtonGlyph("\uF067");
        public static readonly BadgeButtonGlyph Minus = new BadgeButtonGlyph("\uF068");
        public static readonly BadgeButtonGlyph SortUp = new BadgeButtonGlyph("\uF0DE");
        public static readonly BadgeButtonGlyph SortDown = new BadgeButtonGlyph("\uF0DD");
        public static readonly BadgeButtonGlyph Exclamation = new BadgeButtonGlyph("\uF12A");
        public static readonly BadgeButtonGlyph ExclamationCircle = new BadgeButtonGlyph("\uF06A");
        public static readonly BadgeButtonGlyph ExclamationTriangle = new BadgeButtonGlyph("\uF071");
        public static readonly BadgeButtonGlyph MaglifyGlass = new BadgeButtonGlyph("\uF002");
        public static readonly BadgeButtonGlyph Flag = new BadgeButtonGlyph("\uF024");
        public static readonly BadgeButtonGlyph Compass = new BadgeButtonGlyph("\uF14E");
        public static readonly BadgeButtonGlyph Vehicle = new BadgeButtonGlyph("\uF0D1");
        public static readonly BadgeButtonGlyph TurnRight = new BadgeButtonGlyph("\uF064");
        public static readonly BadgeButtonGlyph MapSetting = new BadgeButtonGlyph("\uF279");
        public static readonly BadgeButtonGlyph TiltPerspective = new BadgeButtonGlyph("\uF1B2");
        public static readonly BadgeButtonGlyph TiltOverhead = new BadgeButtonGlyph("\uF0C8");

        public static string GetFontName(BadgeButtonGlyph glyph) => glyph.FontFamily;

        /// <summary>
        /// Color.Default means no disabled colour has been chosen.
        /// </summary>
        public static readonly BindableProperty DisabledTextColorProperty =
            BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(BadgeButton), Color.Default);

        /// <param name="size">Width and height; double.MaxValue lets the layout size it.</param>
        public BadgeButton(BadgeButtonGlyph glyph, Color? color = null, Color? backgroundColor = null,
                           double defaultSize = DefaultSize, double fontSize = DefaultFontSize)
            : this(glyph, defaultSize, defaultSize)
        {
            // The chained constructor has already run. A null colour keeps the Button's own, and
            // fontSize double.MaxValue keeps DefaultFontSize.
            if (color.HasValue) TextColor = color.Value;
            if (backgroundColor.HasValue) BackgroundColor = backgroundColor.Value;
            if (fontSize != double.MaxValue) FontSize = fontSize;
        }

        /// <summary>
        /// Width or height double.MaxValue leaves that request unset, so the layout decides it.
        /// </summary>
        public BadgeButton(BadgeButtonGlyph glyph, double width, double height)
        {
            Glyph = glyph;
            // Text and font are copied from the glyph once. Glyph has no setter, so the icon is
            // fixed for the button's life.
            Text = glyph.Text;
            FontFamily = glyph.FontFamily;
            // The first constructor may replace this afterwards.
            FontSize = DefaultFontSize;
            if (width != double.MaxValue) WidthRequest = width;
            if (height != double.MaxValue) HeightRequest = height;
        }

        public BadgeButtonGlyph Glyph { get; }

        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        public bool HasShadow { get; set; }

        /// <summary>The glyph sits on a filled circle of the background colour.</summary>
        public bool HasCircleBackground { get; set; }

        /// <summary>Where the icon turns about, as fractions of the button (0.5: centre).</summary>
        public double IconAnchorX { get; set; } = 0.5;

        /// <summary>
        /// Vertical counterpart of IconAnchorX; 0.5 is the middle.
        /// </summary>
        public double IconAnchorY { get; set; } = 0.5;

        /// <summary>The icon's rotation in degrees.</summary>
        public double IconRotation { get; set; }
    }
}
