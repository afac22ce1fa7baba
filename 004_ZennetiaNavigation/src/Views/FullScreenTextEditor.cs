/*
 * Fills the screen with a larger text editor beside a Done button, seeded from an existing
 * CustomEditor. It copies the source editor's text, placeholder text and placeholder colour into a
 * new editor. Every edit is written back to the source editor. The Done button runs the supplied
 * popView callback to close the screen. Colours bind to CurrentPalette paths, so they resolve
 * against whatever binding context this grid inherits.
 */
using System;
using System.ComponentModel;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class FullScreenTextEditor : Grid
    {
        #region Constructors

        public FullScreenTextEditor(CustomEditor editor, Action popView)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            ColumnSpacing = 0;
            CreateChildViews(editor, popView);
        }

        private void CreateChildViews(CustomEditor editor, Action popView)
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
            };
            // The star column gives the editor all the width the auto-sized Done column does not
            // take.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});

            _editor = new CustomEditor();
            var fontsize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Medium, true);
            _editor.HorizontalOptions = LayoutOptions.FillAndExpand;
            _editor.VerticalOptions = LayoutOptions.FillAndExpand;
            _editor.PlaceholderText = editor.PlaceholderText;
            _editor.CustomPlaceholderColor = editor.CustomPlaceholderColor;
            _editor.FontSize = fontsize;
            // The background and text colours bind to palette paths rather than using fixed
            // values, so they follow the inherited binding context.
            _editor.SetBinding(BackgroundColorProperty, "CurrentPalette.LightBackground");
            _editor.SetBinding(Editor.TextColorProperty, "CurrentPalette.DarkText");
            _editor.SetBinding(Editor.PlaceholderColorProperty, "CurrentPalette.DarkText");
            // The text is copied before the handler is attached on the next line, so this initial
            // copy is not written back to the source editor.
            _editor.Text = editor.Text;
            // The sync runs in one direction only: later changes to the source editor's text do
            // not reach this editor.
            _editor.TextChanged += UpdateEditor(editor);
            _editor.AutomationId = "FullScreenTextEditor.EditorMessage";

            // The sizes scale with the font size. For example, a font size of 20 gives a padding
            // of 5, a height of 80 and a width of 120.
            _doneButton = new Button
            {
                FontSize = fontsize,
                Padding = fontsize / 4,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = fontsize * 4,
                WidthRequest = fontsize * 6
            };

            UIHelper.BindText(_doneButton, "word/pascal/done");
            _doneButton.SetBinding(Button.TextColorProperty, "CurrentPalette.NavigationBarForeground");
            _doneButton.SetBinding(BackgroundColorProperty, "CurrentPalette.NavigationBarBackground");
            // The command wraps popView directly, so tapping Done runs the callback with no check
            // and no text handling of its own.
            _doneButton.Command = new Command(popView);
            _doneButton.AutomationId = "FullScreenTextEditor.ButtonDone";

            var doneFrame = new Frame
            {
                    Padding = 0,
                HasShadow = false,
                CornerRadius = 0,
                Content = new StackLayout
                {

                    Children =
                    {
                        _doneButton
                    }

                }
            };

            doneFrame.SetBinding(BackgroundColorProperty, "CurrentPalette.Silver");

            Children.Add(_editor, 0, 0);
            Children.Add(doneFrame, 1, 0);

        }
        #endregion

        #region Public member functions

        /// <summary>
        /// This works only after construction, because _editor is created in CreateChildViews.
        /// </summary>
        public void FocusEditor()
        {
            _editor.Focus();
        }

        #endregion

        #region Private member functions
        /// <summary>
        /// Returns a handler that captures the source editor and overwrites its Text with each new
        /// value, keeping it in step on every keystroke.
        /// </summary>
        private EventHandler<TextChangedEventArgs> UpdateEditor(CustomEditor editor)
        {
            return (s, e) =>
            {
                editor.Text = e.NewTextValue;
            };
        }
        #endregion

        #region Fields

        private CustomEditor _editor;
        private Button _doneButton;
        #endregion
    }
}
