/*
 * Supplies font and element sizes that adapt to the current screen. Fixed tables hold one value
 * per id for small and large screens, and element entries also vary by orientation. The screen
 * class comes from the longer of UIHelper's height and width. An optional factor then stretches
 * the value by how far the current height or width lies from a baseline. Nothing is cached: every
 * call reads UIHelper again, so results follow rotation or resizing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>
    /// The ScreenSize property maps the long screen side as follows: below 600 is VerySmall, 600 to
    /// 999 is Small, and 1000 or more is Large.
    /// </summary>
    public enum ScreenSize { Large, Small, VerySmall };

    public static class UISizeManager
    {
        /// <summary>
        /// Most font entries get their large-screen size by adding this to the small-screen size.
        /// The two RouteDetail entries add three times it (6). A few entries set both sizes
        /// explicitly or keep them equal.
        /// </summary>
        private const int largeScreenFontIncrease = 2;

        /// <summary>
        /// Every FontSizeIds member has an entry here. A new member needs one too, or GetFontSize
        /// throws KeyNotFoundException. For example, Heading is 20 on small screens and 22 on large
        /// ones, before scaling.
        /// </summary>
        private static Dictionary<FontSizeIds, FontSizes> _fondSizeTable = new Dictionary<FontSizeIds, FontSizes>
        {
            {
                FontSizeIds.Heading,
                new FontSizes {smallScreen = 20, LargeScreen = 20 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.HeadingIcon,
                new FontSizes {smallScreen = 32, LargeScreen = 32 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.ContentRow,
                new FontSizes {smallScreen = 16, LargeScreen = 16 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.Input,
                new FontSizes {smallScreen = 20, LargeScreen = 20 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.Subheading,
                new FontSizes {smallScreen = 14, LargeScreen = 14 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.SmallButton,
                new FontSizes {smallScreen = 14, LargeScreen = 14 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.IconButton,
                new FontSizes {smallScreen = 32, LargeScreen = 32 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.IconLabel,
                new FontSizes {smallScreen = 28, LargeScreen = 34}
            },
            {
                FontSizeIds.Title,
                new FontSizes {smallScreen = 18, LargeScreen = 18 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.ExtraLarge,
                new FontSizes {smallScreen = 22, LargeScreen = 22 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.Large,
                new FontSizes {smallScreen = 20, LargeScreen = 20 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.MediumLarge,
                new FontSizes {smallScreen = 18, LargeScreen = 18 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.Medium,
                new FontSizes {smallScreen = 16, LargeScreen = 16 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.SmallMedium,
                new FontSizes {smallScreen = 14, LargeScreen = 14 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.Small,
                new FontSizes {smallScreen = 12, LargeScreen = 12 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.Tiny,
                new FontSizes {smallScreen = 10, LargeScreen = 10 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.TinyTiny,
                new FontSizes {smallScreen = 8, LargeScreen = 8 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.ListIcon,
                new FontSizes {smallScreen = 20, LargeScreen = 20 + largeScreenFontIncrease}
            },
            {
                FontSizeIds.StartButton,
                new FontSizes { smallScreen = 40, LargeScreen = 40}
            },
            {
                FontSizeIds.MoveGpsButton,
                new FontSizes { smallScreen = 40, LargeScreen = 40}
            },
            {
                FontSizeIds.GuidanceTopButton,
                new FontSizes { smallScreen = 20, LargeScreen = 20}
            },
            {
                FontSizeIds.GuidanceTopButtonSmall,
                new FontSizes { smallScreen = 18, LargeScreen = 18}
            },
            {
                FontSizeIds.RouteDetailDistance,
                new FontSizes { smallScreen = 18, LargeScreen = 18 + 3*largeScreenFontIncrease}
            },
            {
                FontSizeIds.RouteDetailDescription,
                new FontSizes { smallScreen = 20, LargeScreen = 20 + 3*largeScreenFontIncrease}
            },
            {
                FontSizeIds.MessagePanelPortrait,
                new FontSizes { smallScreen = 16, LargeScreen = 20}
            },
            {
                FontSizeIds.MessagePanelLandscape,
                new FontSizes { smallScreen = 22, LargeScreen = 24}
            },
            {
                FontSizeIds.MessagePanelLandscapeRouteView,
                new FontSizes { smallScreen = 15, LargeScreen = 20}
            },
            {
                FontSizeIds.MessagePanelSafetyViewPortrait,
                new FontSizes { smallScreen = 20, LargeScreen = 22}
            },
            {
                FontSizeIds.MessagePanelSafetyViewLandscape,
                new FontSizes { smallScreen = 24, LargeScreen = 26}
            },
            {
                FontSizeIds.RouteOverviewMainAddress,
                new FontSizes { smallScreen = 19, LargeScreen = 21}
            },
            {
                FontSizeIds.RouteOverviewSubAddress,
                new FontSizes { smallScreen = 13, LargeScreen = 15}
            },
        };

        /// <summary>
        /// Members are listed in a different order from the table; lookups go by key, so the order
        /// has no effect.
        /// </summary>
        public enum FontSizeIds
        {
            Heading,
            HeadingIcon,
            ContentRow,
            ListIcon,
            Input,
            SmallButton,
            IconButton,
            IconLabel,
            Subheading,
            Title,
            ExtraLarge,
            Large,
            MediumLarge,
            Medium,
            SmallMedium,
            Small,
            Tiny,
            TinyTiny,
            StartButton,
            MoveGpsButton,
            GuidanceTopButton,
            GuidanceTopButtonSmall,
            RouteDetailDistance,
            RouteDetailDescription,
            MessagePanelPortrait,
            MessagePanelLandscape,
            MessagePanelLandscapeRouteView,
            MessagePanelSafetyViewPortrait,
            MessagePanelSafetyViewLandscape,
            RouteOverviewMainAddress,
            RouteOverviewSubAddress,
        }

        /// <summary>
        /// A value pair per font id. Only the screen class picks between the two fields;
        /// orientation plays no part.
        /// </summary>
        private struct FontSizes
        {
            /// <summary>
            /// Chosen when the long screen side is below 1000; LargeScreen is chosen otherwise.
            /// </summary>
            public double smallScreen;
            public double LargeScreen;
        }

        /// <summary>
        /// Every member has an entry in _elementSizeTable. A new member needs one, or
        /// GetElementSize throws KeyNotFoundException.
        /// </summary>
        public enum ElementIds
        {
            HeaderHeight,
            ContentRowHeight,
            ContentTwoLineRowHeight,
            ButtonSize,
            ButtonPadding,
            ListIndentation,
            ListIconWidth,
            ListIconLeftPadding,
            ListIconSpacing,
            StartButtonSize,
            StartButtonRightGap,
            MoveGpsButtonSize,
            MoveGpsButtonRightGap,
            NavigationBarContentHeight,
            GuidanceTopButtonSize,
            LocationViewHeaderHeight,
            LocationViewDetailHeight,
            RouteViewHeaderHeight,
            LeftPanelWidth,
            MainMenuHeaderHeight,
            ProgressBarHeight,
            ArrivalBarHeight,
            NavigramHeight,
            RouteFeedbackSize,
            PositiveNegativeFeedbackSize,
        }

        /// <summary>
        /// The screen class and orientation pick one of the four values. isVertical decides which
        /// axis's scale factor stretches the picked value.
        /// </summary>
        private struct ElementSizes
        {
            public double landscapeSmallScreen;
            public double portraitSmallScreen;
            public double landscapeLargeScreen;
            public double portraitLargeScreen;
            /// <summary>
            /// When true, the value is scaled by ScaleY (height-based); when false, by ScaleX
            /// (width-based).
            /// </summary>
            public bool isVertical;
        }

        /// <summary>
        /// Many entries repeat the same number in all four slots, so for those ids only the scale
        /// factor makes the result vary. Others differ by class, such as LeftPanelWidth at 240 or
        /// 368, or by orientation, such as LocationViewHeaderHeight at 135 landscape or 90
        /// portrait.
        /// </summary>
        private static Dictionary<ElementIds, ElementSizes> _elementSizeTable = new Dictionary<ElementIds, ElementSizes>
        {
            {
                ElementIds.HeaderHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 60,
                    portraitSmallScreen = 60,
                    landscapeLargeScreen = 60,
                    portraitLargeScreen = 60,
                    isVertical = true
                }
            },
            {
                ElementIds.ContentRowHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 48,
                    portraitSmallScreen = 48,
                    landscapeLargeScreen = 48,
                    portraitLargeScreen = 48,
                    isVertical = true
                }
            },
            {
                ElementIds.ContentTwoLineRowHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 72,
                    portraitSmallScreen = 72,
                    landscapeLargeScreen = 72,
                    portraitLargeScreen = 72,
                    isVertical = true
                }
            },
            {
                ElementIds.ButtonSize,
                new ElementSizes()
                {
                    landscapeSmallScreen = 45,
                    portraitSmallScreen = 45,
                    landscapeLargeScreen = 45,
                    portraitLargeScreen = 45,
                    isVertical = true
                }
            },
            {
                ElementIds.ButtonPadding,
                new ElementSizes()
                {
                    landscapeSmallScreen = 10,
                    portraitSmallScreen = 10,
                    landscapeLargeScreen = 10,
                    portraitLargeScreen = 10,
                    isVertical = true
                }
            },
            {
                ElementIds.ListIndentation,
                new ElementSizes()
                {
                    landscapeSmallScreen = 72,
                    portraitSmallScreen = 60,
                    landscapeLargeScreen = 72,
                    portraitLargeScreen = 60,
                    isVertical = false
                }
            },
            {
                ElementIds.ListIconWidth,
                new ElementSizes()
                {
                    landscapeSmallScreen = 20,
                    portraitSmallScreen = 20,
                    landscapeLargeScreen = 20,
                    portraitLargeScreen = 20,
                    isVertical = false
                }
            },
            {
                ElementIds.ListIconLeftPadding,
                new ElementSizes()
                {
                    landscapeSmallScreen = 20,
                    portraitSmallScreen = 20,
                    landscapeLargeScreen = 20,
                    portraitLargeScreen = 20,
                    isVertical = false
                }
            },
            {
                ElementIds.ListIconSpacing,
                new ElementSizes()
                {
                    landscapeSmallScreen = 20,
                    portraitSmallScreen = 20,
                    landscapeLargeScreen = 20,
                    portraitLargeScreen = 20,
                    isVertical = false
                }
            },
            {
                ElementIds.NavigationBarContentHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 45,
                    portraitSmallScreen = 45,
                    landscapeLargeScreen = 50,
                    portraitLargeScreen = 50,
                    isVertical = true
                }
            },
            {
                ElementIds.GuidanceTopButtonSize,
                new ElementSizes()
                {
                    landscapeSmallScreen = 30,
                    portraitSmallScreen = 30,
                    landscapeLargeScreen = 30,
                    portraitLargeScreen = 30,
                    isVertical = true
                }
            },
            {
                ElementIds.LocationViewHeaderHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 135,
                    portraitSmallScreen = 90,
                    landscapeLargeScreen = 135,
                    portraitLargeScreen = 90,
                    isVertical = true
                }
            },
            {
                ElementIds.LocationViewDetailHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 150,
                    portraitSmallScreen = 150,
                    landscapeLargeScreen = 150,
                    portraitLargeScreen = 150,
                    isVertical = true
                }
            },
            {
                ElementIds.RouteViewHeaderHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 175,
                    portraitSmallScreen = 175,
                    landscapeLargeScreen = 200,
                    portraitLargeScreen = 200,
                    isVertical = true
                }
            },
            {
                ElementIds.LeftPanelWidth,
                new ElementSizes()
                {
                    landscapeSmallScreen = 240,
                    portraitSmallScreen = 240,
                    landscapeLargeScreen = 368,
                    portraitLargeScreen = 368,
                    isVertical = false
                }
            },
            {
                ElementIds.MainMenuHeaderHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 132,
                    portraitSmallScreen = 132,
                    landscapeLargeScreen = 142,
                    portraitLargeScreen = 142,
                    isVertical = false
                }
            },
            {
                ElementIds.StartButtonSize,
                new ElementSizes()
                {
                    landscapeSmallScreen = 56,
                    portraitSmallScreen = 56,
                    landscapeLargeScreen = 56,
                    portraitLargeScreen = 56,
                    isVertical = true
                }
            },
            {
                ElementIds.StartButtonRightGap,
                new ElementSizes()
                {
                    landscapeSmallScreen = 4,
                    portraitSmallScreen = 4,
                    landscapeLargeScreen = 10,
                    portraitLargeScreen = 10,
                    isVertical = false
                }
            },
            {
                ElementIds.MoveGpsButtonSize,
                new ElementSizes()
                {
                    landscapeSmallScreen = 56,
                    portraitSmallScreen = 56,
                    landscapeLargeScreen = 56,
                    portraitLargeScreen = 56,
                    isVertical = true
                }
            },
            {
                ElementIds.MoveGpsButtonRightGap,
                new ElementSizes()
                {
                    landscapeSmallScreen = 4,
                    portraitSmallScreen = 4,
                    landscapeLargeScreen = 10,
                    portraitLargeScreen = 10,
                    isVertical = false
                }
            },
            {
                ElementIds.ProgressBarHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 10,
                    portraitSmallScreen = 12,
                    landscapeLargeScreen = 10,
                    portraitLargeScreen = 12,
                    isVertical = true
                }
            },
            {
                ElementIds.ArrivalBarHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 25,
                    portraitSmallScreen = 25,
                    landscapeLargeScreen = 25,
                    portraitLargeScreen = 25,
                    isVertical = true
                }
            },
            {
                ElementIds.NavigramHeight,
                new ElementSizes()
                {
                    landscapeSmallScreen = 30,
                    portraitSmallScreen = 30,
                    landscapeLargeScreen = 40,
                    portraitLargeScreen = 40,
                    isVertical = true
                }
            },
            {
                ElementIds.RouteFeedbackSize,
                new ElementSizes()
                {
                    landscapeSmallScreen = 70,
                    portraitSmallScreen = 70,
                    landscapeLargeScreen = 80,
                    portraitLargeScreen = 80,
                    isVertical = true
                }
            },
            {
                ElementIds.PositiveNegativeFeedbackSize,
                new ElementSizes()
                {
                    landscapeSmallScreen = 190,
                    portraitSmallScreen = 190,
                    landscapeLargeScreen = 220,
                    portraitLargeScreen = 220,
                    isVertical = true
                }
            },
        };

        /// <summary>
        /// Taking the longer side keeps the screen class the same when the device rotates.
        /// </summary>
        private static double ScreenLongDimension => Math.Max(UIHelper.Height, UIHelper.Width);

        /// <summary>
        /// For example, a 800 × 1280 screen has a long side of 1280 and is large, while 480 × 800
        /// is small.
        /// </summary>
        public static bool IsSmallScreen => ScreenLongDimension < 1000;
        public static bool IsLargeScreen => !IsSmallScreen;

        /// <summary>
        /// Large is checked first, so the 600 threshold only splits screens that are already small.
        /// For example, 480 × 800 gives Small and 320 × 480 gives VerySmall.
        /// </summary>
        public static ScreenSize ScreenSize {
            get {
                if (IsLargeScreen) {
                    return ScreenSize.Large;
                }

                if (ScreenLongDimension < 600) {
                   return ScreenSize.VerySmall;
                }

                return ScreenSize.Small;
            }
        }

        /// <summary>
        /// The height factor is 1 + w × (h − b) / h, where the baseline b is 615 with weight 0.5 in
        /// portrait and 360 with weight 1 in landscape. At the baseline it is exactly 1; above it
        /// is greater and below it is less. For example, a portrait height of 800 gives 1 + 0.5 ×
        /// 185/800 ≈ 1.116, and a landscape height of 720 gives 1.5.
        /// </summary>
        private static double ScaleY()
        {
            if (UIHelper.IsPortrait)
            {
                return 1d + 0.5 * ((UIHelper.Height - 615) / UIHelper.Height);
            }

            return 1d + (UIHelper.Height - 360) / UIHelper.Height;
        }

        /// <summary>
        /// This mirrors ScaleY with the axes swapped: portrait widths use baseline 360 at full
        /// weight, and landscape widths use baseline 615 at weight 0.6. For example, a landscape
        /// width of 1230 gives 1 + 0.6 × 615/1230 = 1.3, and a portrait width of 720 gives 1.5.
        /// </summary>
        private static double ScaleX()
        {
            if (UIHelper.IsPortrait)
            {
                return 1d + (UIHelper.Width - 360) / UIHelper.Width;
            }

            return 1d + 0.6 * (UIHelper.Width - 615) / UIHelper.Width;
        }

        /// <summary>
        /// The average of both axis factors, used for fonts so text follows both dimensions; for
        /// example, factors of 1.3 and 1.5 give 1.4.
        /// </summary>
        private static double ScaleXY()
        {
            return (ScaleX() + ScaleY()) / 2f;
        }

        /// <summary>
        /// Scales values that are not in the tables, using the same factors as the table lookups so
        /// they stay in proportion.
        /// </summary>
        public static double ScaledY(double y)
        {
            return y * ScaleY();
        }

        public static double ScaledX(double x)
        {
            return x * ScaleX();
        }

        public static double ScaledXY(double val)
        {
            return val * ScaleXY();
        }

        /// <summary>
        /// Picks the small or large row from IsSmallScreen, then the portrait or landscape value,
        /// then optionally applies one axis factor. For example, LeftPanelWidth on a large
        /// landscape screen 1230 wide gives 368 × 1.3 = 478.4. With doScaling false it stays 368,
        /// as used where a fixed size is needed.
        /// </summary>
        public static double GetElementSize(ElementIds id, bool doScaling = true)
        {
            var sizes = _elementSizeTable[id];
            double result;

            if (IsSmallScreen)
            {
                result = (UIHelper.IsPortrait) ? sizes.portraitSmallScreen : sizes.landscapeSmallScreen;
            }
            else
            {
                result = (UIHelper.IsPortrait) ? sizes.portraitLargeScreen : sizes.landscapeLargeScreen;
            }

            if (doScaling)
            {
                // Height-like entries follow ScaleY and width-like entries follow ScaleX, so each
                // value only grows along the axis it measures.
                result *= sizes.isVertical ? ScaleY() : ScaleX();
            }

            return result;
        }

        /// <summary>
        /// The table ignores orientation for fonts, so orientation only enters through ScaleXY. For
        /// example, Heading on a large screen with factors 1.3 and 1.5 gives 22 × 1.4 = 30.8.
        /// </summary>
        public static double GetFontSize(FontSizeIds id, bool doScaling = true)
        {
            var sizes = _fondSizeTable[id];
            var result = IsSmallScreen ? sizes.smallScreen : sizes.LargeScreen;

            if (doScaling)
            {
                result *= ScaleXY();
            }

            return result;
        }

        /// <summary>
        /// Xamarin.Forms' two-value Thickness sets left and right to the first value and top and
        /// bottom to the second. Here 10 is scaled by the width factor and 14 by the height factor.
        /// </summary>
        public static Thickness GetContentMarginOfSettingsScreen()
        {
            return new Thickness(ScaledX(10), ScaledY(14));
        }

    }
}
