/*
 * Builds a vertical list of tappable text rows from ListItemData entries, with a thin gray
 * separator after each row. Items are read only once, in the constructor. Tapping a row passes
 * that entry's Data to whatever ItemTapped holds at the moment of the tap.
 */
using System;
using System.Collections.Generic;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;
using ListRule = Zennetia.Navigation.Views.Rule;

namespace Zennetia.Navigation.Views
{
    public class ListItemData
    {
        public string AutomationId { get; set; }

        public string Text { get; set; }
        
        public object Data { get; set; }
        
        public ListItemData(string automationId, string text, object data)
        {
            AutomationId = automationId;
            Text = text;
            Data = data;
        }
    }

    public class CustomListView : StackLayout
    {
        /// <summary>
        /// Starts as a no-op, so taps before a handler is assigned do nothing. The row commands
        /// read this field when tapped, so replacing it after construction takes effect.
        /// </summary>
        public Action<object> ItemTapped = item => { };

        public CustomListView(List<ListItemData> items)
        {
            BackgroundColor = Color.Transparent;
            
            #region General
            double textSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow);
            // Vertical padding equals the font size, with none at the sides. For example, a size
            // of 16 gives 16 above and 16 below each row.
            var padding = new Thickness(0, textSize);
            
            Spacing = 0;

            #endregion

            // An empty list yields an empty layout, and a null list throws here.
            foreach (var item in items)
            {
                var text = item.Text;
                
                var label = new Label()
                {
                    AutomationId = item.AutomationId,
                    Text = text,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Padding = padding,
                    Style = StyleHelper.GetStyle(StyleHelper.FontStyle.SemiBoldStyle, StyleHelper.UIElementType.Label),
                    FontSize = textSize,
                };
                // The path resolves against the label's inherited BindingContext, so the color
                // only applies when that context exposes CurrentPalette.
                label.SetBinding(Label.TextColorProperty, "CurrentPalette.SearchViewMenuText");

                label.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        // Each loop iteration captures its own item, so every row reports the Data
                        // of the entry it was built from.
                        ItemTapped(item.Data);
                    })
                });
                
                Children.Add(label);
                // A separator follows every row, including the last one.
                Children.Add(CreateSectionSeparator());
            }
        }

        /// <summary>
        /// A horizontal rule one unit high, gray at 0.6 opacity. With Spacing set to 0, it sits
        /// flush against the neighbouring rows.
        /// </summary>
        View CreateSectionSeparator()
            => new ListRule(ListRule.RuleOrientation.Horizontal)
            {
                BackgroundColor = Color.Gray,
                Opacity = 0.6,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 1
            };
    }
}
