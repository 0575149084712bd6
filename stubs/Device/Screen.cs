// Part of the Android device stand-in: reads what is on the screen, as text, and finds the element
// a command names. Only visible elements count; each row of a list is one line.
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    class Screen
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>Each text that a command may name, with its element.</summary>
        public readonly List<(string Text, Element Element)> Targets = new List<(string, Element)>();
        public readonly List<View> Views = new List<View>();
        public bool ShowsSyncfusion;

        public Screen(Element root)
        {
            if (root != null)
                Walk(root, Lines);
        }

        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return null;
            }
        }

        public Element Find(string text)
        {
            var exact = Targets.FirstOrDefault(x => x.Text == text);
            if (exact.Element != null)
                return exact.Element;
            return Targets.FirstOrDefault(x => x.Text.Contains(text)).Element;
        }

        void Target(string text, Element element)
        {
            if (!string.IsNullOrEmpty(text))
                Targets.Add((text, element));
        }

        void Walk(Element element, List<string> into)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view)
                Views.Add(view);
            if (element.GetType().Namespace?.StartsWith("Syncfusion") == true)
                ShowsSyncfusion = true;

            switch (element)
            {
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    if (!string.IsNullOrEmpty(text))
                        into.Add(text);
                    Target(text, label);
                    break;
                case Button button:
                    var name = string.IsNullOrEmpty(button.Text) ? ImageName(button.ImageSource) : button.Text;
                    into.Add("[" + name + "]" + (button.IsEnabled ? "" : " (disabled)"));
                    Target(name, button);
                    break;
                case SfRadioButton radio:
                    into.Add((radio.IsChecked == true ? "(o) " : "( ) ") + radio.Text);
                    Target(radio.Text, radio);
                    break;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    into.Add("<" + placeholder + ": " + ((input as Entry)?.Text ?? (input as Editor)?.Text ?? (input as SearchBar)?.Text) + ">");
                    Target(placeholder, input);
                    break;
                case Switch toggle:
                    var track = (Renderers.Of(toggle) as Xamarin.Forms.Platform.Android.SwitchRenderer)?.Control?.TrackDrawable.ColorFilter;
                    into.Add("switch " + (toggle.IsToggled ? "on" : "off") + (track == null ? "" : " (track " + track + ")"));
                    break;
                case Image image:
                    var source = ImageName(image.Source);
                    into.Add("image " + source);
                    Target(source, image);
                    break;
                case WebView web:
                    into.Add("web " + ((Renderers.Of(web) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.CurrentUrl ?? (web.Source as UrlWebViewSource)?.Url)
                        + Renderers.Describe(web));
                    break;
                case ListView list:
                    if (list.HeaderElement != null)
                        Walk(list.HeaderElement, into);
                    foreach (var cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                        into.Add("row: " + Row(cell is ViewCell viewCell ? viewCell.View : cell));
                    if (list.FooterElement != null)
                        Walk(list.FooterElement, into);
                    break;
                case SfListView sfList:
                    ShowsSyncfusion = true;
                    foreach (var row in ((IElementController)sfList.Content).LogicalChildren)
                    {
                        var kind = row.BindingContext is GroupResult ? "group: " : sfList.ItemOf(row) != null ? "row: " : "swipe: ";
                        into.Add(kind + Row(row));
                    }
                    break;
                default:
                    foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                        Walk(child, into);
                    break;
            }
        }

        string Row(Element row)
        {
            var parts = new List<string>();
            if (row is TextCell textCell)
                parts.Add(textCell.Text);
            else if (row != null)
                Walk(row, parts);
            return string.Join(" | ", parts);
        }
    }
}
