// Part of the console stand-in for the phone (see Program.cs): the screen as text. It prints the
// page on top (title, then labels, entries, buttons and list rows in layout order; hidden views
// are left out; a list row shows the texts of its cell on one line) and finds the views that
// typed commands tap or type into.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Zennetia.Navigation.Views;

namespace Zennetia.NavigationHost
{
    public static class ScreenPrinter
    {
        /// <summary>The page the driver sees: the open drawer, or the top page of the stack.</summary>
        public static Page VisiblePage(Application app)
        {
            Page page = app.MainPage;
            if (page == null) return null;
            if (page.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
            while (true)
            {
                if (page is FlyoutPage flyout) page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else if (page is NavigationPage navigation) page = navigation.CurrentPage;
                else return page;
            }
        }

        public static string Print(Page page)
        {
            var text = new StringBuilder();
            text.AppendLine($"== {page?.Title} ==");
            if (page != null) Walk(page, text);
            return text.ToString();
        }

        static void Walk(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case MenuButton menuButton:
                    text.AppendLine($"[{menuButton.Text}]");
                    return;
                case BadgeButton badge when badge.Text == BadgeButton.Tick.Text || badge.Text == BadgeButton.BackArrow.Text:
                    // A tick marks the chosen option of the text after it; [<] is the page's back arrow.
                    if (badge.Text == BadgeButton.Tick.Text) text.Append("[x] ");
                    else text.AppendLine("[<]");
                    return;
                case Switch toggle:
                    // The state goes after the text before the switch (its label).
                    if (text.ToString().EndsWith(System.Environment.NewLine)) text.Length -= System.Environment.NewLine.Length;
                    text.AppendLine($" [{(toggle.IsToggled ? "on" : "off")}]{(toggle.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Button button:
                    if (!string.IsNullOrEmpty(button.Text)) text.AppendLine($"[{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Entry entry:
                    var value = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    text.AppendLine($"{entry.Placeholder ?? entry.AutomationId}: <{value}>{(entry.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Label label:
                    var shown = label.FormattedText?.ToString().TrimEnd() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(shown)) text.AppendLine(shown);
                    return;
                case WebView web:
                    foreach (var line in WebText(web)) text.AppendLine(line);
                    return;
                case ListView list:
                    foreach (var row in Rows(list)) text.AppendLine($"- {RowText(row)}");
                    return;
            }
            foreach (var child in Children(element)) Walk(child, text);
        }

        /// <summary>
        /// The text of a local page a web view shows. As on the phone, file:///android_asset/ is
        /// the app's shipped data (here the host's folder).
        /// </summary>
        static IEnumerable<string> WebText(WebView web)
        {
            const string assets = "file:///android_asset/";
            var url = (web.Source as UrlWebViewSource)?.Url ?? string.Empty;
            var path = url.StartsWith(assets) ? System.IO.Path.Combine(System.AppContext.BaseDirectory, url.Substring(assets.Length))
                : url.StartsWith("file://") ? url.Substring("file://".Length) : null;
            if (path == null || !System.IO.File.Exists(path)) return new[] { $"[web page {url} not found]" };
            var html = System.IO.File.ReadAllText(path);
            var body = System.Text.RegularExpressions.Regex.Replace(html, "(?s)<head>.*?</head>|<[^>]+>", "\n");
            return body.Split('\n').Select(l => System.Net.WebUtility.HtmlDecode(l).Trim()).Where(l => l.Length > 0);
        }

        /// <summary>The cells of a list's rows: its item template (or a text cell) over each item.</summary>
        public static IEnumerable<Cell> Rows(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < rows.Count; i++) yield return rows[i];
        }

        /// <summary>The texts a row's cell shows, in layout order.</summary>
        public static IEnumerable<string> RowTexts(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t));
                case ViewCell viewCell:
                    var text = new StringBuilder();
                    Walk(viewCell.View, text);
                    return text.ToString().Split(System.Environment.NewLine).Where(t => t.Length > 0);
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>A row as printed: the texts of its cell on one line.</summary>
        public static string RowText(Cell cell) => string.Join(" | ", RowTexts(cell));

        static IEnumerable<Element> Children(Element element) =>
            ((IElementController)element).LogicalChildren.ToList();

        /// <summary>All views of the page in layout order, hidden ones left out.</summary>
        public static IEnumerable<Element> Views(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            if (element is MenuButton) yield break;
            foreach (var child in Children(element))
                foreach (var view in Views(child)) yield return view;
        }
    }
}
