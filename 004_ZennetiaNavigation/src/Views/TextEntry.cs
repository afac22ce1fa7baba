using System;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    /// A text field with an optional border, the keyboard's action key (Done, Next, Go) and
    /// control over suggestions.
    /// </summary>
    public class TextEntry : Entry
    {
        public enum ActionButton
        {
            Done,
            Next,
            Go,
        }

        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(TextEntry), false);

        public static readonly BindableProperty ImeNeedExtraUiProperty =
            BindableProperty.Create(nameof(ImeNeedExtraUi), typeof(bool), typeof(TextEntry), false,
                                    propertyChanged: (b, o, n) => ((TextEntry)b).OnImeNeedExtraUiPropertyChanged?.Invoke((TextEntry)b));

        public bool HasBorder
        {
            get => (bool)GetValue(HasBorderProperty);
            set => SetValue(HasBorderProperty, value);
        }

        /// <summary>Whether the keyboard may cover the screen while typing (landscape).</summary>
        public bool ImeNeedExtraUi
        {
            get => (bool)GetValue(ImeNeedExtraUiProperty);
            set => SetValue(ImeNeedExtraUiProperty, value);
        }

        public event Action<TextEntry> OnImeNeedExtraUiPropertyChanged;

        public bool ForceNoSuggestions { get; set; }

        /// <summary>The keyboard offers plain ASCII only.</summary>
        public bool AsciiOnly { get; set; }

        public ActionButton Action { get; set; } = ActionButton.Done;

        /// <summary>The keyboard's action key was pressed: the entry is completed.</summary>
        public void OnAction()
        {
            SendCompleted();
        }
    }
}
