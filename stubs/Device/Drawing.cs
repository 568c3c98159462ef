// Stands in for the phone's screen: draws the visible page as an indented text tree (kind, x:Name, text or value),
// list rows through their templates, toolbar items, pending dialogs, the loading HUD and what was shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using InstantApp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    /// <summary>
    /// One drawing of the screen: the lines and the elements behind them.
    /// </summary>
    internal class Drawing
    {
        /// <summary>
        /// An element on the screen (or a list row / group header).
        /// </summary>
        internal class Node
        {
            public Element Element;
            public Node Up;
            public string Name;
            public string[] Texts = new string[0];
            public ListView List;
            public int Group;
            public int Index;
            public int Row = -1;
            public bool Header;
        }

        public List<Node> Shown = new List<Node>();
        private StringBuilder _text = new StringBuilder();
        private Dictionary<object, string> _names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        private bool _hidden;
        private bool _quiet;
        private int _rows;

        public string Text { get { return _text.ToString(); } }

        /// <summary>
        /// Draws the page the user sees under root; with hidden, hidden elements are taken too (not for showing).
        /// </summary>
        public Drawing(Page root, bool hidden)
        {
            _hidden = hidden;
            var path = new List<Page>();
            for (var p = root; p != null; p = Down(p))
            {
                path.Add(p);
                Names(p);
            }
            var page = path.Last();
            _text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") + " ==");
            foreach (var item in path.SelectMany(p => p.ToolbarItems))
                Add(item, 0, null);
            foreach (var child in Children(page))
                Visit(child, 0, null);

            lock (DeviceHost.Dialogs)
                foreach (var d in DeviceHost.Dialogs)
                    _text.AppendLine("[" + d.Kind + "] " + d.Title + ": " + d.Message + "  < " + string.Join(" | ", d.Buttons ?? new string[0]) + " >");
            if (DeviceHost.Hud != null)
                _text.AppendLine("HUD: " + DeviceHost.Hud);
            if (DeviceHost.Shared.Count > 0)
                _text.AppendLine("Shared: " + DeviceHost.Shared.Last());
            lock (DeviceHost.Errors)
                foreach (var ex in DeviceHost.Errors.Skip(Math.Max(0, DeviceHost.Errors.Count - 3)))
                    _text.AppendLine("Crash: " + ex.GetType().Name + ": " + ex.Message);
        }

        /// <summary>
        /// The page shown inside p (a navigation page's current page, a master/detail page's master or detail).
        /// </summary>
        public static Page Visible(Page p)
        {
            while (Down(p) != null)
                p = Down(p);
            return p;
        }

        private static Page Down(Page p)
        {
            if (p is NavigationPage nav)
                return nav.CurrentPage;
            if (p is MasterDetailPage md)
                return md.IsPresented ? md.Master : md.Detail;
            return null;
        }

        /// <summary>
        /// The element with this x:Name, else with this text, else whose text contains it.
        /// </summary>
        public Node Find(string nameOrText)
        {
            var found = Shown.FirstOrDefault(s => s.Name == nameOrText)
                ?? Shown.FirstOrDefault(s => s.Texts.Any(t => string.Equals(t.Trim(), nameOrText.Trim(), StringComparison.OrdinalIgnoreCase)))
                ?? Shown.FirstOrDefault(s => s.Texts.Any(t => t.IndexOf(nameOrText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
            if (found == null)
                throw new InvalidOperationException("Not on the screen: " + nameOrText);
            return found;
        }

        public static T Inside<T>(Element e) where T : Element
        {
            foreach (var child in Children(e))
            {
                var found = child as T ?? Inside<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static List<string> PickerItems(Picker picker)
        {
            if (picker.Items.Count > 0 || picker.ItemsSource == null)
                return picker.Items.ToList();
            // Items from ItemsSource are shown by their ToString() even when the picker's
            // ItemDisplayBinding is set, unlike the Xamarin.Forms Picker, which shows the bound
            // property of each item.
            return picker.ItemsSource.Cast<object>().Select(i => "" + i).ToList();
        }

        private static IEnumerable<Element> Children(Element e)
        {
            Element one = null;
            if (e is ContentPage page)
                one = page.Content;
            else if (e is ScrollView scroll)
                one = scroll.Content;
            else if (e is ContentView content)
                one = content.Content;
            else if (e is ViewCell cell)
                one = cell.View;
            else if (e is Layout<View> layout)
                return layout.Children;
            return one == null ? new Element[0] : new[] { one };
        }

        private void Visit(Element e, int depth, Node up)
        {
            if (!_hidden && e is VisualElement visual && !visual.IsVisible)
                return;
            Names(e);
            var node = Add(e, depth, up);
            var inner = depth + 1;
            if (node == null)
            {
                node = new Node { Element = e, Up = up };
                Shown.Add(node);
                inner = depth;
            }
            if (e is ListView list)
                Rows(list, inner, node);
            foreach (var child in Children(e).ToList())
                Visit(child, inner, node);
        }

        /// <summary>
        /// Adds the element's line; null when it is a plain layout that shows nothing of its own.
        /// </summary>
        private Node Add(Element e, int depth, Node up)
        {
            var name = NameOf(e);
            var gestures = e is View view ? view.GestureRecognizers.ToList() : new List<IGestureRecognizer>();
            var plain = e is Layout || e is ContentView || e is ScrollView || e is Cell || e is BoxView;
            if (e is Label empty && string.IsNullOrEmpty(empty.Text) && empty.FormattedText == null)
                plain = true;
            if (plain && e.GetType().Assembly == typeof(View).Assembly && name == null && gestures.Count == 0)
                return null;

            var node = new Node { Element = e, Up = up, Name = name };
            var line = new StringBuilder(e.GetType().Name);
            if (name != null)
                line.Append(" " + name);
            var texts = new List<string>();
            string value = null;
            // In the chain below, a TimePicker is always drawn as hh:mm whatever its Format, while
            // the Xamarin.Forms TimePicker formats its time with Format (the short time pattern
            // "t" by default).
            if (e is Label label)
                texts.Add(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
            else if (e is MenuItem item)
                texts.Add(item.Text);
            else if (e is Button button)
            {
                texts.Add(button.Text);
                value = "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)");
            }
            else if (e is Entry entry)
            {
                texts.Add(entry.Text);
                texts.Add(entry.Placeholder);
                // An entry with IsPassword set still shows its text in clear here, whereas the
                // Xamarin.Forms Entry masks it on the phone.
                value = string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : "\"" + entry.Text + "\"";
            }
            else if (e is Switch toggle)
                value = toggle.IsToggled ? "on" : "off";
            else if (e is Slider slider)
                value = "" + slider.Value;
            else if (e is DatePicker date)
                texts.Add(value = date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "yyyy-MM-dd" : date.Format));
            else if (e is TimePicker time)
                texts.Add(value = time.Time.ToString(@"hh\:mm"));
            else if (e is Picker picker)
            {
                texts.Add(picker.Title);
                var items = PickerItems(picker);
                value = (picker.Title == null ? "" : "\"" + picker.Title + "\" ") + "= " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "-");
            }
            else if (e is Image image && image.Source is FileImageSource file)
            {
                texts.Add(file.File);
                value = "(" + file.File + ")";
            }
            else if (e is ActivityIndicator spinner)
                value = spinner.IsRunning ? "running" : "stopped";
            texts.RemoveAll(t => t == null);
            node.Texts = texts.ToArray();
            if (value == null && texts.Count > 0 && texts[0] != "")
                value = "\"" + texts[0] + "\"";
            if (value != null)
                line.Append(" " + value.Replace("\n", " | "));
            if (gestures.OfType<TapGestureRecognizer>().Any())
                line.Append(" (tap)");
            if (gestures.OfType<SwipeGestureRecognizer>().Any())
                line.Append(" (swipe)");
            Print(depth, line.ToString());
            Shown.Add(node);
            return node;
        }

        private void Rows(ListView list, int depth, Node up)
        {
            if (list.ItemsSource == null)
                return;
            if (!list.IsGroupingEnabled)
            {
                var i = 0;
                foreach (var item in list.ItemsSource)
                    Row(list, 0, i++, item, depth, up);
                return;
            }
            var g = 0;
            foreach (var group in list.ItemsSource)
            {
                var header = new Node { Element = list, Up = up, List = list, Group = g, Header = true };
                Shown.Add(header);
                var cell = Cell(list.GroupHeaderTemplate, group, list);
                var first = Shown.Count;
                _quiet = true;
                if (cell != null)
                    Visit(cell, depth + 1, header);
                _quiet = false;
                var texts = Shown.Skip(first).SelectMany(s => s.Texts).Where(t => t != "").ToList();
                // Without a GroupHeaderTemplate the header shows the group's ToString() and
                // ignores GroupDisplayBinding, which the Xamarin.Forms ListView uses for the
                // header text in that case when it is set.
                Print(depth, "-- " + (cell == null ? "" + group : string.Join(" ", texts)));
                var i = 0;
                foreach (var item in (IEnumerable)group)
                    Row(list, g, i++, item, depth, up);
                g++;
            }
        }

        private void Row(ListView list, int group, int index, object item, int depth, Node up)
        {
            var cell = Cell(list.ItemTemplate, item, list);
            var row = new Node { Element = (Element)cell ?? list, Up = up, List = list, Group = group, Index = index, Row = _rows++ };
            Shown.Add(row);
            Print(depth, "[" + row.Row + "]" + (cell == null ? " \"" + item + "\"" : ""));
            if (cell != null)
                foreach (var child in Children(cell).ToList())
                    Visit(child, depth + 1, row);
        }

        private static Cell Cell(DataTemplate template, object item, ListView list)
        {
            if (template == null)
                return null;
            var content = template.CreateContent();
            var cell = content as Cell ?? new ViewCell { View = (View)content };
            cell.BindingContext = item;
            cell.Parent = list;
            return cell;
        }

        private void Print(int depth, string line)
        {
            if (!_quiet)
                _text.Append(' ', depth * 2).AppendLine(line);
        }

        /// <summary>
        /// StyleId, else x:Name, else AutomationId (as UI tests find elements on the phone).
        /// </summary>
        private string NameOf(Element e)
        {
            if (!string.IsNullOrEmpty(e.StyleId))
                return e.StyleId;
            if (_names.TryGetValue(e, out var name))
                return name;
            return string.IsNullOrEmpty(e.AutomationId) ? null : e.AutomationId;
        }

        /// <summary>
        /// Learns the x:Names of an app page or control from the fields its XAML build step made.
        /// </summary>
        private void Names(Element e)
        {
            for (var t = e.GetType(); t != null && t.Assembly == typeof(App).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(e) is Element named && !_names.ContainsKey(named))
                        _names[named] = f.Name;
        }
    }
}
