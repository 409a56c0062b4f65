// The phone's screen as text: the page on top, the questions put to the user, then each visible element in
// order. This is no part of the app: it reads the Forms pages the way a user reads the phone's screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Launcher
{
    /// <summary>One thing on the screen: a label, entry, editor, search bar, button, picker, date, switch, check box,
    /// image, signature pad, list, list row, toolbar item or tab.</summary>
    public sealed class Item
    {
        public string Kind { get; internal set; }
        /// <summary>Its x:Name, else the field that holds it, else its placeholder, title or image file.</summary>
        public string Name { get; internal set; }
        /// <summary>What it shows: its text, value or selection.</summary>
        public string Text { get; internal set; }
        /// <summary>The view, cell, toolbar item or tab page.</summary>
        public object Element { get; internal set; }
        /// <summary>For a row and what lies in it: the list, the row's number (from 1) and the item it shows.</summary>
        public Item List { get; internal set; }
        public int Row { get; internal set; }
        public object Data { get; internal set; }
        /// <summary>Every text the user sees on it (a row's labels).</summary>
        public IReadOnlyList<string> Texts { get; internal set; } = new string[0];
        internal Action Tap;
        internal int Depth;

        // Pass 0: its text is this; 1: its name is this; 2: its text contains this.
        internal bool Shows(string text, int pass) =>
            (pass == 1 ? new[] { Name } : new[] { Text }.Concat(Texts)).Any(t => t != null && (pass < 2 ? string.Equals(t.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase)
                : t.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
    }

    public sealed class Screen
    {
        static readonly FieldInfo NameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly Dictionary<Type, FieldInfo[]> ElementFields = new Dictionary<Type, FieldInfo[]>();

        readonly List<Item> items = new List<Item>();

        /// <summary>The pages shown, from the application's main page (or the modal page or popup on top) down to the page on top.</summary>
        public IReadOnlyList<Page> Pages { get; private set; }
        public Page Page => Pages.LastOrDefault();
        public string Title { get; private set; }
        public IReadOnlyList<StandIn.Prompt> Prompts { get; private set; }
        /// <summary>The busy indicator's message while the app shows one, else null.</summary>
        public string Hud { get; private set; }
        public IReadOnlyList<Item> Items => items;

        public static Screen Capture()
        {
            var screen = new Screen { Prompts = StandIn.Phone.OpenPrompts, Pages = Shown(), Hud = CRM.CrossDevice.CrossHUD.Current.Status };
            var page = screen.Page;
            screen.Title = page == null ? null : string.IsNullOrEmpty(page.Title) ? "[" + page.GetType().Name + "]" : page.Title;
            foreach (var tabs in screen.Pages.OfType<TabbedPage>())
                foreach (var tab in tabs.Children)
                    screen.items.Add(new Item { Kind = "tab", Text = tab.Title, Element = tab, Data = tabs, Tap = () => tabs.CurrentPage = tab });
            if (page != null) screen.Walk(page, null);
            foreach (var toolbarItem in screen.Pages.SelectMany(p => p.ToolbarItems))
                screen.items.Add(new Item { Kind = "toolbar", Text = toolbarItem.Text, Name = NameOf(toolbarItem), Element = toolbarItem, Tap = ((IMenuItemController)toolbarItem).Activate });
            return screen;
        }

        static List<Page> Shown()
        {
            var pages = new List<Page>();
            // The app is on the screen while one of its activities runs.
            Page page = StandIn.ActivityThread.Top == null ? null : Application.Current?.MainPage;
            if (page == null) return pages;
            page = (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page != null)
            {
                pages.Add(page);
                page = page switch
                {
                    FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
                    NavigationPage n => n.CurrentPage,
                    TabbedPage t => t.CurrentPage,
                    _ => null,
                };
            }
            return pages;
        }

        /// <summary>The first item, in screen order, that shows this text, else that has this name, else whose text contains it;
        /// a row gives way to what lies in it and matches too (the finger is on that).</summary>
        public Item Find(string text, Func<Item, bool> which)
        {
            for (var pass = 0; pass < 3; pass++)
            {
                var hit = items.FirstOrDefault(i => which(i) && i.Shows(text, pass));
                if (hit != null)
                    return items.FirstOrDefault(i => which(i) && i.Depth > hit.Depth && i.List == hit.List && i.Row == hit.Row && i.Shows(text, pass)) ?? hit;
            }
            return null;
        }

        public Item Find(string text, params string[] kinds) => Find(text, i => kinds.Contains(i.Kind));

        void Add(Item item, Item row)
        {
            if (row != null) { item.List = row.List; item.Row = row.Row; item.Data = row.Data; item.Depth = 2; }
            items.Add(item);
        }

        void Walk(Element element, Item row)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var view = element as View;
            var name = view == null ? null : NameOf(view);
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (string.IsNullOrEmpty(text)) return;
                    Add(new Item { Kind = "label", Name = name, Text = text, Element = label, Tap = TapOf(label, row) }, row);
                    return;
                case Entry entry:
                    Add(new Item { Kind = "entry", Name = name ?? entry.Placeholder, Text = Value(entry.Text, entry.Placeholder, entry.IsPassword), Element = entry }, row);
                    return;
                case Editor editor:
                    Add(new Item { Kind = "editor", Name = name ?? editor.Placeholder, Text = Value(editor.Text, editor.Placeholder, false), Element = editor }, row);
                    return;
                case SearchBar search:
                    Add(new Item { Kind = "search", Name = name ?? search.Placeholder, Text = Value(search.Text, search.Placeholder, false), Element = search }, row);
                    return;
                case Button button:
                    Add(new Item { Kind = "button", Name = name, Text = button.Text, Element = button, Tap = () => { if (button.IsEnabled) button.SendClicked(); } }, row);
                    return;
                case ImageButton imageButton:
                    Add(new Item { Kind = "button", Name = name ?? FileOf(imageButton.Source), Element = imageButton, Tap = () => { if (imageButton.IsEnabled) imageButton.SendClicked(); } }, row);
                    return;
                case Picker picker:
                    var options = picker.Items.ToList();
                    Add(new Item { Kind = "picker", Name = name ?? picker.Title, Element = picker, Texts = options,
                        Text = (picker.SelectedIndex >= 0 && picker.SelectedIndex < options.Count ? options[picker.SelectedIndex] : "[" + picker.Title + "]")
                            + "  {" + string.Join(" | ", options.Take(12)) + (options.Count > 12 ? $" | ...{options.Count - 12} more" : "") + "}" }, row);
                    return;
                case DatePicker date:
                    Add(new Item { Kind = "date", Name = name, Text = date.Date.ToString("yyyy-MM-dd"), Element = date }, row);
                    return;
                case Switch toggle:
                    Add(new Item { Kind = "switch", Name = name, Text = toggle.IsToggled ? "on" : "off", Element = toggle, Tap = () => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; } }, row);
                    return;
                case CheckBox check:
                    Add(new Item { Kind = "check", Name = name, Text = check.IsChecked ? "[x]" : "[ ]", Element = check, Tap = () => { if (check.IsEnabled) check.IsChecked = !check.IsChecked; } }, row);
                    return;
                case Image image:
                    if (TapOf(image, null) is Action tapImage)
                        Add(new Item { Kind = "image", Name = name ?? FileOf(image.Source), Element = image, Tap = tapImage }, row);
                    return;
                case SignaturePadView pad:
                    Add(new Item { Kind = "signature", Name = name, Text = pad.IsBlank ? "blank" : "signed", Element = pad }, row);
                    break;
                case ListView list:
                    Rows(list, name);
                    return;
                case ItemsView itemsView:
                    Rows(itemsView, name);
                    return;
            }
            var children = ((IElementController)element).LogicalChildren.AsEnumerable();
            if (element is Grid) children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
            foreach (var child in children.ToList()) Walk(child, row);
        }

        static string Value(string text, string placeholder, bool password) =>
            string.IsNullOrEmpty(text) ? "[" + placeholder + "]" : password ? new string('*', text.Length) : text;

        static string FileOf(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString();

        /// <summary>A touch on the view goes to the nearest tap gesture under the finger: its own or a container's, up to its
        /// row (then the row is tapped) or its page.</summary>
        static Action TapOf(View view, Item row)
        {
            for (Element e = view; e != null && !(e is Page) && !(e is Cell) && !(e is ItemsView); e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
                    return () => taps.ForEach(t => t.SendTapped(v));
            return row?.Tap;
        }

        void Rows(ListView list, string name)
        {
            var header = Header(list, name);
            if (list.Header is View top) Walk(top, null);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var number = 0;
            for (var g = 0; g < (list.IsGroupingEnabled ? templated.Count : 1); g++)
            {
                var group = list.IsGroupingEnabled ? templated.GetGroup(g) : templated;
                if (list.IsGroupingEnabled && group.HeaderContent != null)
                    items.Add(new Item { Kind = "group", List = header, Texts = CellTexts(group.HeaderContent), Element = group.HeaderContent, Depth = 1 });
                for (var i = 0; i < group.Count; i++)
                {
                    var cell = group[i];
                    int groupIndex = g, inGroup = i;
                    var row = new Item { Kind = "row", List = header, Row = ++number, Data = cell.BindingContext, Element = cell, Depth = 1,
                        Tap = () => { if (list.IsGroupingEnabled) list.NotifyRowTapped(groupIndex, inGroup, cell); else list.NotifyRowTapped(inGroup, cell); } };
                    Cell(cell, row);
                }
            }
            if (list.Footer is View bottom) Walk(bottom, null);
        }

        void Rows(ItemsView list, string name)
        {
            var header = Header(list, name);
            var number = 0;
            foreach (var data in list.ItemsSource ?? new object[0])
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, list) : list.ItemTemplate;
                var view = Realized(list, data, template);
                var row = new Item { Kind = "row", List = header, Row = ++number, Data = data, Element = view, Depth = 1,
                    Tap = () => { if (list is SelectableItemsView s && s.SelectionMode != SelectionMode.None) s.SelectedItem = data; } };
                if (view == null) { row.Texts = new[] { data?.ToString() }; items.Add(row); continue; }
                items.Add(row);
                var first = items.Count;
                Walk(view, row);
                row.Texts = Fold(first, row);
            }
        }

        Item Header(Element list, string name)
        {
            // An unnamed list goes by its place among the lists on the screen: #1, #2, ...
            var header = new Item { Kind = "list", Name = name ?? "#" + (items.Count(i => i.Kind == "list") + 1), Element = list };
            header.List = header;
            items.Add(header);
            return header;
        }

        void Cell(Cell cell, Item row)
        {
            items.Add(row);
            var first = items.Count;
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, row);
                    row.Texts = Fold(first, row);
                    break;
                default:
                    row.Texts = CellTexts(cell);
                    break;
            }
        }

        // The labels of a row are its text; a label with a tap of its own, and what else lies in the row, stay items.
        List<string> Fold(int first, Item row)
        {
            var inRow = items.Skip(first).ToList();
            items.RemoveRange(first, inRow.Count);
            items.AddRange(inRow.Where(i => i.Kind != "label" || i.Tap != row.Tap));
            return inRow.Where(i => i.Kind == "label").Select(i => i.Text).ToList();
        }

        List<string> CellTexts(Cell cell)
        {
            if (cell is TextCell text) return new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)).ToList();
            if (cell is ViewCell view && view.View != null)
            {
                var first = items.Count;
                Walk(view.View, null);
                var texts = items.Skip(first).Where(i => i.Kind == "label").Select(i => i.Text).ToList();
                items.RemoveRange(first, items.Count - first);
                return texts;
            }
            return new List<string>();
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, (DataTemplate Template, View View)>> realized =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, (DataTemplate, View)>>();

        /// <summary>The view the template makes for the item, bound to it; made once per list and item, as the platform keeps it while shown.</summary>
        static View Realized(ItemsView list, object data, DataTemplate template)
        {
            if (template == null || data == null) return null;
            var views = realized.GetValue(list, _ => new Dictionary<object, (DataTemplate, View)>(ReferenceEqualityComparer.Instance));
            if (views.TryGetValue(data, out var made) && made.Template == template) return made.View;
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view == null) return null;
            view.BindingContext = data;
            view.Parent = list;
            views[data] = (template, view);
            return view;
        }

        /// <summary>The element's x:Name (from its name scopes), else the name of the field of a page or view that holds it.</summary>
        public static string NameOf(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is NameScope scope && NameScopeValues?.GetValue(scope) is Dictionary<object, string> names && names.TryGetValue(element, out var name))
                    return name;
                foreach (var field in FieldsOf(e.GetType()))
                    if (ReferenceEquals(field.GetValue(e), element))
                        return field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
            }
            return null;
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            lock (ElementFields)
            {
                if (ElementFields.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => typeof(Element).IsAssignableFrom(f.FieldType)));
                return ElementFields[type] = list.ToArray();
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("== ").Append(Title ?? "(the app is not on the screen)").AppendLine(" ==");
            if (Hud != null) sb.Append("(busy) ").AppendLine(Hud);
            foreach (var prompt in Prompts)
                sb.Append("? ").Append(string.Join(": ", new[] { prompt.Title, prompt.Message }.Where(t => !string.IsNullOrEmpty(t))))
                  .Append("  ").Append(string.Join(" ", prompt.Buttons.Where(b => b != null).Select(b => "[" + b + "]")))
                  .AppendLine(prompt.TakesText ? "  (or answer with the text)" : "");
            var tabs = items.Where(i => i.Kind == "tab").ToList();
            if (tabs.Count > 0) sb.Append("tabs: ").AppendLine(string.Join(" | ", tabs.Select(t => ((TabbedPage)t.Data).CurrentPage == t.Element ? "*" + t.Text + "*" : t.Text)));
            foreach (var item in items)
            {
                var indent = item.Depth == 2 ? "      " : "";
                switch (item.Kind)
                {
                    case "tab": case "toolbar": continue;
                    case "list":
                        sb.Append("list ").Append(item.Name).AppendLine(items.Any(i => i.Kind == "row" && i.List == item) ? ":" : ": (empty)");
                        continue;
                    case "row": sb.Append("  ").Append(item.Row).Append(". ").AppendLine(string.Join(" | ", item.Texts)); continue;
                    case "group": sb.Append("  -- ").AppendLine(string.Join(" | ", item.Texts)); continue;
                    case "label": sb.Append(indent).Append("label: ").Append(item.Text).AppendLine(item.Tap != null ? "  (tap)" : ""); continue;
                }
                var disabled = item.Element is VisualElement v && !v.IsEnabled || item.Element is InputView input && input.IsReadOnly ? "  (disabled)" : "";
                sb.Append(indent).Append(item.Kind).Append(item.Name == null ? "" : " " + item.Name)
                  .Append(item.Text == null ? "" : ": " + item.Text).AppendLine(disabled);
            }
            var toolbar = items.Where(i => i.Kind == "toolbar").ToList();
            if (toolbar.Count > 0) sb.Append("toolbar: ").AppendLine(string.Join(" | ", toolbar.Select(t => t.Text ?? t.Name)));
            return sb.ToString().TrimEnd();
        }
    }
}
