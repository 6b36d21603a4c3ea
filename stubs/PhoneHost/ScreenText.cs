// Stand-in for the phone's screen (the host's part): what the phone drew, written as text. Each
// visible element that shows something is one line, indented by the depth of the shown elements
// that hold it: texts, text boxes with their text, buttons, list items with their texts, images
// with their source or size, the browser's address, the ad. Layout panels, templates and invisible
// or collapsed elements add no line. The same walk finds the element the user names in a command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using C1.Phone;
using Microsoft.Phone.Controls;

namespace Obvovia.Host
{
    /// <summary>
    /// One element as shown: its line, and the texts and name a command can call it by.
    /// </summary>
    public sealed class ShownElement
    {
        public ShownElement(UIElement element, int depth, string line, IList<KeyValuePair<string, UIElement>> texts)
        {
            Element = element;
            Depth = depth;
            Line = line;
            Texts = texts;
        }

        public UIElement Element { get; private set; }

        public int Depth { get; private set; }

        public string Line { get; private set; }

        /// <summary>
        /// The texts shown, each with the element inside this one that shows it.
        /// </summary>
        public IList<KeyValuePair<string, UIElement>> Texts { get; private set; }

        public string Name
        {
            get
            {
                var element = Element as FrameworkElement;
                return element == null ? "" : element.Name;
            }
        }
    }

    /// <summary>
    /// Walks the shown elements under a root, in the order the phone drew them.
    /// </summary>
    public static class ScreenText
    {
        private const double ScreenWidth = 480;

        /// <summary>
        /// The lines of the elements under root (root itself included), at depth and below.
        /// </summary>
        public static List<ShownElement> Walk(UIElement root, int depth)
        {
            var shown = new List<ShownElement>();
            Walk(root, depth, 0, 1, shown, new HashSet<UIElement>());
            return shown;
        }

        public static bool IsShown(UIElement element)
        {
            return element.Visibility == Visibility.Visible && element.Opacity > 0;
        }

        /// <summary>
        /// No layout: an element sits as far left as its parent, moved by its render transform;
        /// one moved wholly off the screen sideways (as the photo viewer moves the photos beside
        /// the current one) is not shown. left is where the parent sits and scale how much it is
        /// enlarged (a zoomed photo).
        /// </summary>
        private static bool IsOnScreen(UIElement element, ref double left, ref double scale)
        {
            var fe = element as FrameworkElement;
            double width = fe == null ? 0 : fe.ActualWidth;
            if (element.RenderTransform != null)
            {
                left += element.RenderTransform.TransformBounds(new Rect(0, 0, width, fe == null ? 0 : fe.ActualHeight)).X;
                scale *= element.RenderTransform.TransformBounds(new Rect(0, 0, 1, 1)).Width;
            }
            return left < ScreenWidth && left + Math.Max(width, 1) > 0;
        }

        private static void Walk(UIElement element, int depth, double left, double scale, List<ShownElement> shown, HashSet<UIElement> items)
        {
            if (element == null || !IsShown(element) || !IsOnScreen(element, ref left, ref scale))
                return;
            var texts = new List<KeyValuePair<string, UIElement>>();
            string line = Describe(element, scale, items, texts);
            if (line != null)
            {
                shown.Add(new ShownElement(element, depth, line, texts));
                if (IsLeaf(element, items))
                    return;
                depth++;
            }
            var itemsControl = element as ItemsControl;
            if (itemsControl != null)
            {
                DependencyObject container;
                for (int i = 0; (container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i)) != null; i++)
                    items.Add((UIElement)container);
            }
            foreach (var child in element.VisualChildren.ToList())
                Walk(child, depth, left, scale, shown, items);
        }

        /// <summary>
        /// Elements shown as one line with everything they hold: buttons, text boxes, menu items,
        /// and list items without buttons or boxes of their own.
        /// </summary>
        private static bool IsLeaf(UIElement element, HashSet<UIElement> items)
        {
            return element is ButtonBase || element is TextBox || element is C1TextBoxBase || element is C1MenuItem
                || element is Image || element is TextBlock || element is WebBrowser
                || (items.Contains(element) && !HoldsControls(element));
        }

        private static bool HoldsControls(UIElement element)
        {
            foreach (var child in element.VisualChildren)
                if ((IsShown(child) && (child is ButtonBase || child is TextBox || child is C1TextBoxBase)) || HoldsControls(child))
                    return true;
            return false;
        }

        /// <summary>
        /// The element's line, or null for an element that only holds others; texts gets what
        /// the line shows, for finding the element by it.
        /// </summary>
        private static string Describe(UIElement element, double scale, HashSet<UIElement> items, List<KeyValuePair<string, UIElement>> texts)
        {
            string name = NameOf(element);
            var textBlock = element as TextBlock;
            if (textBlock != null)
            {
                if (string.IsNullOrWhiteSpace(textBlock.Text))
                    return null;
                string text = textBlock.Text.Trim();
                texts.Add(new KeyValuePair<string, UIElement>(text, element));
                return name == "" ? text : "[text " + name + "] " + text;
            }
            var textBox = element as TextBox;
            if (textBox != null)
                return Control("textbox", name, textBox, Quote(textBox.Text));
            var c1TextBox = element as C1TextBoxBase;
            if (c1TextBox != null)
                return Control("textbox", name, c1TextBox, Quote(c1TextBox.C1Text));
            var menuItem = element as C1MenuItem;
            if (menuItem != null)
            {
                string header = Convert.ToString(menuItem.Header);
                texts.Add(new KeyValuePair<string, UIElement>(header, element));
                return Control("item", name, menuItem, header);
            }
            var image = element as Image;
            if (image != null)
            {
                string source = ImageText(image);
                if (source == null)
                    return null;
                texts.Add(new KeyValuePair<string, UIElement>(source, element));
                string zoom = Math.Abs(scale - 1) < 0.01 ? "" : string.Format(System.Globalization.CultureInfo.InvariantCulture, " (zoom {0:0.#})", scale);
                return "[image" + (name == "" ? "" : " " + name) + "] " + source + zoom;
            }
            var browser = element as WebBrowser;
            if (browser != null)
                return "[browser" + (name == "" ? "" : " " + name) + "] " + browser.Source;
            if (element is AdDuplex.AdControl)
                return "[ad" + (name == "" ? "" : " " + name) + "]";
            var progress = element as PerformanceProgressBar;
            if (progress != null)
                return progress.IsIndeterminate ? "[working]" : null;
            var button = element as ButtonBase;
            if (button != null)
                return Control("button", name, button, Inner(element, texts));
            if (items.Contains(element) && !HoldsControls(element))
            {
                string inner = Inner(element, texts);
                return inner == "" ? null : "[item" + (name == "" ? "" : " " + name) + (IsSelected(element) ? " selected" : "") + "] " + inner;
            }
            if (element is ItemsControl && !(element is C1ContextMenu) && ((ItemsControl)element).ItemContainerGenerator.ContainerFromIndex(0) != null)
                return "[list" + (name == "" ? "" : " " + name) + "]";
            return null;
        }

        /// <summary>
        /// The tile list that element is in, with the tile holding it; null when it is in none.
        /// </summary>
        public static C1TileListBox TileListOf(UIElement element, out C1ListBoxItem tile)
        {
            tile = null;
            for (; element != null; element = element.VisualParent)
            {
                if (tile == null)
                    tile = element as C1ListBoxItem;
                else if (element is C1TileListBox)
                    return (C1TileListBox)element;
            }
            return null;
        }

        private static bool IsSelected(UIElement element)
        {
            C1ListBoxItem tile;
            var list = TileListOf(element, out tile);
            return list != null && list.SelectedItems.Contains(list.ItemContainerGenerator.ItemFromContainer(tile));
        }

        /// <summary>
        /// A box's text on one line: in quotes, its line breaks as \n.
        /// </summary>
        private static string Quote(string text)
        {
            return "\"" + (text ?? "").TrimEnd('\r', '\n').Replace("\r\n", "\n").Replace("\n", "\\n") + "\"";
        }

        private static string Control(string kind, string name, System.Windows.Controls.Control control, string text)
        {
            return "[" + kind + (name == "" ? "" : " " + name) + "] " + text + (control.IsEnabled ? "" : " (disabled)");
        }

        /// <summary>
        /// The texts and images inside an element shown as one line, joined by " | ".
        /// </summary>
        private static string Inner(UIElement element, List<KeyValuePair<string, UIElement>> texts)
        {
            var parts = new List<string>();
            var shown = new List<ShownElement>();
            foreach (var child in element.VisualChildren.ToList())
                Walk(child, 0, 0, 1, shown, new HashSet<UIElement>());
            foreach (var inner in shown)
            {
                if (inner.Element is TextBlock)
                {
                    if (!parts.Contains(inner.Texts[0].Key))
                    {
                        texts.Add(inner.Texts[0]);
                        parts.Add(inner.Texts[0].Key);
                    }
                }
                else if (inner.Element is Image)
                {
                    texts.Add(new KeyValuePair<string, UIElement>(inner.Line, inner.Element));
                    parts.Add(inner.Line);
                }
            }
            return string.Join(" | ", parts);
        }

        private static string ImageText(Image image)
        {
            var bitmap = image.Source as BitmapSource;
            if (bitmap == null)
                return null;
            var bitmapImage = bitmap as BitmapImage;
            if (bitmap.Content != null)
                return bitmap.Content.Length + " bytes";
            if (bitmapImage != null && bitmapImage.UriSource != null)
            {
                // A web address without its query (keys and signatures).
                var uri = bitmapImage.UriSource;
                return uri.IsAbsoluteUri ? uri.GetLeftPart(UriPartial.Path) : uri.OriginalString;
            }
            return null;
        }

        /// <summary>
        /// The element's name; none when it only repeats its type (a template's "Button").
        /// </summary>
        private static string NameOf(UIElement element)
        {
            var fe = element as FrameworkElement;
            return fe == null || fe.Name == null || fe.Name == element.GetType().Name ? "" : fe.Name;
        }

        /// <summary>
        /// The lines, indented two spaces a level.
        /// </summary>
        public static void Write(StringBuilder text, IEnumerable<ShownElement> shown)
        {
            foreach (var element in shown)
                text.Append(' ', element.Depth * 2).AppendLine(element.Line);
        }

        /// <summary>
        /// The first shown element called that: by its name or one of its texts, exactly (ignoring
        /// case), else the first whose texts hold it. Found by a text, it is the element inside
        /// that shows the text, so a gesture on it goes up through everything that holds it.
        /// </summary>
        public static UIElement Find(IEnumerable<ShownElement> shown, string called)
        {
            var list = shown.ToList();
            var named = list.FirstOrDefault(e => string.Equals(e.Name, called, StringComparison.OrdinalIgnoreCase));
            if (named != null)
                return named.Element;
            var texts = list.SelectMany(e => e.Texts).ToList();
            var text = texts.FirstOrDefault(t => string.Equals(t.Key, called, StringComparison.OrdinalIgnoreCase));
            if (text.Value == null)
                text = texts.FirstOrDefault(t => t.Key.IndexOf(called, StringComparison.OrdinalIgnoreCase) >= 0);
            return text.Value;
        }
    }
}
