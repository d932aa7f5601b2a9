// The device host's eyes: the screen as plain text, and what on it can be tapped, typed into or toggled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Google.Android.Material.BottomNavigation;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace TalveTro.Device
{
    internal enum TargetKind { Tap, Tab, Field, Switch, Pull }

    internal sealed class Target
    {
        public TargetKind Kind;
        public string Text;
        public List<string> Keys = new List<string>();
        public bool Enabled = true;
        public int Layer;
        public Element Element;
        public Func<bool> Act;

        // A plain Android text view: tried after everything else on its layer.
        public bool Weak;
    }

    internal sealed class ScreenReader
    {
        // Items realized for lists, kept so that what the user typed or toggled in them stays.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _realized = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private readonly List<string> _texts = new List<string>();
        private readonly HashSet<Page> _pages = new HashSet<Page>();
        private List<string> _lines = new List<string>();
        private BottomNavigationView _tabs;
        private int _layer;

        public List<Target> Targets { get; } = new List<Target>();

        public string Read(int intentMark, string browserPage, IEnumerable<string> notes)
        {
            var top = DeviceOs.TopActivity;
            if (DeviceOs.InBackground)
                Emit("home screen (the app is in the background)");
            else if (top == null)
                Emit("activity: none (the app is closed)");
            else
                Activity(top);

            List<Intent> handed;
            lock (DeviceOs.ExternalIntents)
                handed = DeviceOs.ExternalIntents.Skip(intentMark).ToList();
            foreach (var intent in handed)
                Emit("-- handed to " + Describe(intent));
            if (DeviceOs.ExternalApp != null)
                Emit("-- in front: " + Describe(DeviceOs.ExternalApp));
            if (browserPage != null)
                Emit("-- browser page: " + browserPage);
            _lines.AddRange(notes);
            return string.Join("\n", _lines);
        }

        private void Activity(Activity top)
        {
            Emit("activity: " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : " (" + top.Title + ")"));
            WalkAndroid(top.Window.DecorView);
            if (_tabs != null)
                Tabs(_tabs);

            var dialogs = DeviceOs.Dialogs;
            var dialogPages = dialogs.Where(d => d.Content != null).SelectMany(d => Renderers(d.Content)).Select(r => r.Element).OfType<Page>().ToList();
            foreach (var popup in PopupNavigation.Instance.PopupStack.Where(p => !_pages.Contains(p) && !dialogPages.Contains(p)))
            {
                _layer++;
                Emit("-- popup");
                Walk(popup);
            }

            foreach (var dialog in dialogs)
            {
                _layer++;
                Emit("-- dialog" + (Clean(dialog.Title) is string title ? ": " + title : ""), Clean(dialog.Title));
                Emit(Clean(dialog.Message), Clean(dialog.Message));
                if (dialog.Content != null)
                    WalkAndroid(dialog.Content);
                Buttons(dialog.Buttons, b => dialog.Answer(b));
            }

            List<Acr.UserDialogs.Dialog> acr;
            lock (Acr.UserDialogs.UserDialogs.Open)
                acr = Acr.UserDialogs.UserDialogs.Open.ToList();
            foreach (var dialog in acr)
            {
                _layer++;
                var kind = dialog.Kind == Acr.UserDialogs.DialogKind.ActionSheet ? "action sheet" : dialog.Kind.ToString().ToLowerInvariant();
                Emit("-- " + kind + (Clean(dialog.Title) is string title ? ": " + title : ""), Clean(dialog.Title));
                Emit(Clean(dialog.Message), Clean(dialog.Message));
                Buttons(dialog.Buttons, b => dialog.Answer(b));
            }

            if (DeviceOs.Snackbar != null)
            {
                _layer++;
                Emit("-- snackbar");
                WalkAndroid(DeviceOs.Snackbar.View);
            }
        }

        private void Buttons(IReadOnlyList<string> buttons, Action<string> answer)
        {
            if (buttons.Count == 0)
                return;
            Emit(string.Join(" ", buttons.Select(b => "<" + b + ">")));
            foreach (var button in buttons)
                Add(TargetKind.Tap, null, new[] { button }, true, () =>
                {
                    answer(button);
                    return true;
                });
        }

        private void Tabs(BottomNavigationView bar)
        {
            var items = Enumerable.Range(0, bar.Menu.Size()).Select(bar.Menu.GetItem).Where(i => i.IsVisible).ToList();
            Emit("tabs: " + string.Join(" | ", items.Select(i => i.IsChecked ? "*" + i.TitleFormatted + "*" : i.TitleFormatted)));
            foreach (var item in items)
            {
                var view = bar.FindViewById(item.ItemId);
                Add(TargetKind.Tab, null, new[] { item.TitleFormatted }, item.IsEnabled, () => view.PerformClick());
            }
        }

        private void WalkAndroid(AView view)
        {
            if (view.Visibility != Android.Views.ViewStates.Visible)
                return;
            switch (view)
            {
                case IVisualElementRenderer renderer:
                    Walk(renderer.Element);
                    return;
                case BottomNavigationView bar:
                    _tabs = bar;
                    return;
                case AndroidX.AppCompat.Widget.Toolbar toolbar when Clean(toolbar.Title) is string title:
                    Emit("toolbar: " + title, title);
                    break;
                case Android.Widget.TextView text when Clean(text.Text) is string shown:
                    Emit(text is Android.Widget.Button ? "<" + shown + ">" : shown, shown);
                    Add(TargetKind.Tap, null, new[] { shown }, view.Enabled, view.PerformClick);
                    Targets[^1].Weak = !(text is Android.Widget.Button);
                    return;
            }

            if (view is Android.Views.ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    WalkAndroid(group.GetChildAt(i));
        }

        private static IEnumerable<IVisualElementRenderer> Renderers(AView view)
        {
            if (view is IVisualElementRenderer renderer)
                return new[] { renderer };
            return view is Android.Views.ViewGroup group
                ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Renderers(group.GetChildAt(i)))
                : Enumerable.Empty<IVisualElementRenderer>();
        }

        private void Walk(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            var texts = _texts.Count;
            switch (element)
            {
                case NavigationPage navigation:
                    Walk(navigation.CurrentPage);
                    return;
                case TabbedPage tabbed:
                    Walk(tabbed.CurrentPage);
                    return;
                case Page page:
                    _pages.Add(page);
                    Emit("page " + page.GetType().Name + (Clean(page.Title) is string title ? ": " + title : ""));
                    foreach (var item in page.ToolbarItems.Where(i => Clean(i.Text) != null))
                        Button(item.Text, item.IsEnabled, () => ((IMenuItemController)item).Activate());
                    Children(page);
                    break;
                case Label label:
                    Text(label);
                    break;
                case Xamarin.Forms.Button button:
                    Button(Transform(button.Text, button.TextTransform), button.IsEnabled, button.SendClicked, button);
                    return;
                case ImageButton image:
                    Button(Name(image), image.IsEnabled, image.SendClicked, image);
                    return;
                case SfButton button:
                    Capture(() => Walk(button.Content));
                    Button(string.Join(" ", _texts.Skip(texts)), button.IsEnabled && (button.Command?.CanExecute(button.CommandParameter) ?? true),
                        button.SendClicked, button, false);
                    return;
                case InputView input:
                    Field(input);
                    break;
                case Switch toggle:
                    var name = NearestLabel(toggle) ?? Name(toggle);
                    Emit((toggle.IsToggled ? "(on) " : "(off) ") + name);
                    Add(TargetKind.Switch, toggle, new[] { name, Name(toggle) }, toggle.IsEnabled, null);
                    break;
                case Picker picker:
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    Emit("{" + (Clean(picker.Title) ?? NearestLabel(picker)) + ": " + chosen + "}", chosen);
                    Add(TargetKind.Field, picker, new[] { picker.Title, NearestLabel(picker), Name(picker) }, picker.IsEnabled, null);
                    break;
                case ListView list:
                    List(list);
                    break;
                case ItemsView items:
                    Items(items);
                    break;
                case SfChart chart:
                    foreach (var (series, i) in chart.Series.Select((s, i) => (s, i)))
                        Emit("chart " + (Clean(series.Label) ?? "series " + (i + 1)) + ": "
                            + string.Join(", ", series.GetDataPoints().Select(p => Format(p.XValue) + "=" + Format(p.YValue))));
                    break;
                case SfSegmentedControl segments:
                    Segments(segments);
                    break;
                case RefreshView refresh:
                    Add(TargetKind.Pull, refresh, new[] { Name(refresh) }, refresh.IsEnabled, () =>
                    {
                        ((IElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                        return true;
                    });
                    Children(refresh);
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Emit("(busy)");
                    break;
                case SfTextInputLayout layout:
                    Children(layout);
                    if (layout.HasError && Clean(layout.ErrorText) is string error)
                        Emit("error: " + error, error);
                    break;
                default:
                    Children(element);
                    break;
            }

            if (element is View view)
                Tappable(view, texts);
        }

        private void Children(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        private void Text(Label label)
        {
            var spans = label.FormattedText?.Spans;
            var text = Clean(Transform(spans != null ? string.Concat(spans.Select(s => s.Text)) : label.Text, label.TextTransform));
            Emit(text, text);
            foreach (var span in spans?.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
            {
                var taps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                Add(TargetKind.Tap, label, new[] { span.Text }, label.IsEnabled, () =>
                {
                    taps.ForEach(t => t.SendTapped(label));
                    return true;
                });
            }
        }

        private void Button(string text, bool enabled, Action click, Element element = null, bool addText = true)
        {
            text = Clean(text) ?? "?";
            Emit("<" + text + ">" + (enabled ? "" : " [disabled]"), addText ? text : null);
            Add(TargetKind.Tap, element, new[] { text, element == null ? null : Name(element) }, enabled, () =>
            {
                click();
                return true;
            });
        }

        /// <summary>A view the user can tap through a TapGestureRecognizer or XamEffects' tap command; its text is all the text inside it.</summary>
        private void Tappable(View view, int texts)
        {
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            var command = XamEffects.Commands.GetTap(view);
            if (taps.Count == 0 && command == null)
                return;
            var pieces = _texts.Skip(texts).ToList();
            if (pieces.Count == 0 && Name(view) is string name)
                Emit("<" + name + ">");
            var parameter = XamEffects.Commands.GetTapParameter(view);
            Add(TargetKind.Tap, view, pieces.Append(string.Join(" ", pieces)).Append(Name(view)), view.IsEnabled, () =>
            {
                taps.ForEach(t => t.SendTapped(view));
                if (command != null && command.CanExecute(parameter))
                    command.Execute(parameter);
                return true;
            });
        }

        private void Field(InputView input)
        {
            var hint = (input.Parent as SfTextInputLayout ?? input.Parent?.Parent as SfTextInputLayout)?.Hint;
            var label = Clean(input.Placeholder) ?? Clean(hint) ?? NearestLabel(input) ?? Name(input);
            var value = input.Text ?? "";
            if (input is Entry entry && entry.IsPassword)
                value = new string('*', value.Length);
            Emit("[" + label + ": " + value + "]" + (input.IsEnabled ? "" : " [disabled]"));
            Add(TargetKind.Field, input, new[] { input.Placeholder, hint, NearestLabel(input), Name(input) }, input.IsEnabled && !input.IsReadOnly, null);
        }

        private void List(ListView list)
        {
            WalkHeader(list.Header, list.HeaderTemplate);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var groups = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(items.GetGroup).ToList() : new List<ITemplatedItemsList<Cell>> { items };
            for (var g = 0; g < groups.Count; g++)
            {
                var group = groups[g];
                if (list.IsGroupingEnabled)
                    Row("## ", null, true, () => Cell(group.HeaderContent));
                // Each row is read however long the list is, whereas a ListView on a phone shows
                // only the rows scrolled into sight.
                for (var i = 0; i < group.Count; i++)
                {
                    var (groupIndex, index, cell) = (g, i, group[i]);
                    Row("- ", cell, cell.IsEnabled, () => Cell(cell), () =>
                    {
                        list.NotifyRowTapped(groupIndex, index, cell);
                        return true;
                    });
                }
            }

            WalkHeader(list.Footer, list.FooterTemplate);
        }

        private void Cell(Cell cell)
        {
            switch (cell)
            {
                case ViewCell view:
                    Walk(view.View);
                    break;
                case TextCell text:
                    Emit(Clean(text.Text), Clean(text.Text));
                    Emit(Clean(text.Detail), Clean(text.Detail));
                    break;
            }
        }

        private void Items(ItemsView items)
        {
            if (items is CarouselView carousel)
            {
                var current = carousel.CurrentItem ?? carousel.ItemsSource?.Cast<object>().FirstOrDefault();
                if (current != null)
                    Row("- ", null, true, () => Walk(Realize(carousel, current, carousel.ItemTemplate)));
                return;
            }

            var structured = items as StructuredItemsView;
            WalkHeader(structured?.Header, structured?.HeaderTemplate);
            var source = items.ItemsSource?.Cast<object>().Where(i => i != null).ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                if (items.EmptyView is string empty)
                    Emit(Clean(empty), Clean(empty));
                else
                    WalkHeader(items.EmptyView, items.EmptyViewTemplate);
            }

            var grouped = items as GroupableItemsView;
            foreach (var group in grouped?.IsGrouped == true ? source : new List<object> { source })
            {
                if (grouped?.IsGrouped == true)
                    Row("## ", null, true, () => Walk(Realize(items, group, grouped.GroupHeaderTemplate)));
                // Every item is realized and read however long the list is, whereas a
                // CollectionView on a phone creates views only for the items scrolled into sight.
                foreach (var item in ((IEnumerable)group).Cast<object>().Where(i => i != null))
                    Row("- ", null, true, () => Walk(Realize(items, item, items.ItemTemplate)), Select(items, item));
            }

            WalkHeader(structured?.Footer, structured?.FooterTemplate);
        }

        private static Func<bool> Select(ItemsView items, object item)
        {
            if (!(items is SelectableItemsView selectable) || selectable.SelectionMode == SelectionMode.None)
                return null;
            return () =>
            {
                if (selectable.SelectionMode == SelectionMode.Single)
                    selectable.SelectedItem = item;
                else if (!selectable.SelectedItems.Remove(item))
                    selectable.SelectedItems.Add(item);
                return true;
            };
        }

        private void WalkHeader(object header, DataTemplate template)
        {
            if (header is View view)
                Walk(view);
            else if (template != null && header != null && template.CreateContent() is View made)
                Walk(Bind(made, header, null));
            else if (Clean(header as string) is string text)
                Emit(text, text);
        }

        private static View Realize(ItemsView items, object item, DataTemplate template)
        {
            var cache = _realized.GetValue(items, _ => new Dictionary<object, View>());
            if (!cache.TryGetValue(item, out var view))
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : template;
                var content = chosen?.CreateContent();
                view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                cache[item] = Bind(view, item, items);
            }

            return view;
        }

        private static View Bind(View view, object context, Element parent)
        {
            view.BindingContext = context;
            if (parent != null)
                view.Parent = parent;
            return view;
        }

        /// <summary>One list item (or group header) on one line; a tappable item is a target with all its text.</summary>
        private void Row(string prefix, Element element, bool enabled, Action walk, Func<bool> tap = null)
        {
            var texts = _texts.Count;
            var lines = Capture(walk);
            Emit(prefix + string.Join(" | ", lines));
            if (tap != null)
            {
                var pieces = _texts.Skip(texts).ToList();
                Add(TargetKind.Tap, element, pieces.Append(string.Join(" ", pieces)), enabled, tap);
            }
        }

        private void Segments(SfSegmentedControl control)
        {
            var segments = (control.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Select(o => o is SfSegmentItem s ? s.Text : o?.ToString()).ToList();
            Emit("segments: " + string.Join(" | ", segments.Select((s, i) => i == control.SelectedIndex ? "*" + s + "*" : s)));
            foreach (var (segment, index) in segments.Select((s, i) => (s, i)))
            {
                _texts.Add(segment);
                Add(TargetKind.Tap, control, new[] { segment }, control.IsEnabled, () =>
                {
                    control.SelectedIndex = index;
                    return true;
                });
            }
        }

        private List<string> Capture(Action walk)
        {
            var outer = _lines;
            _lines = new List<string>();
            try
            {
                walk();
                return _lines;
            }
            finally
            {
                _lines = outer;
            }
        }

        private void Emit(string line, string text = null)
        {
            if (string.IsNullOrEmpty(line))
                return;
            _lines.Add(line);
            if (!string.IsNullOrEmpty(text))
                _texts.Add(text);
        }

        private void Add(TargetKind kind, Element element, IEnumerable<string> keys, bool enabled, Func<bool> act)
        {
            var names = keys.Select(Clean).Where(k => k != null).Distinct().ToList();
            Targets.Add(new Target { Kind = kind, Element = element, Keys = names, Text = names.FirstOrDefault() ?? "", Enabled = enabled, Layer = _layer, Act = act });
        }

        /// <summary>The label text nearest before (else after) the element among its siblings, then its parent's siblings.</summary>
        private static string NearestLabel(Element element)
        {
            for (var (child, depth) = (element, 0); child.Parent != null && depth < 4; child = child.Parent, depth++)
            {
                var siblings = ((IElementController)child.Parent).LogicalChildren.ToList();
                var at = siblings.IndexOf(child);
                var before = siblings.Take(Math.Max(at, 0)).Reverse().Select(s => LabelsOf(s).LastOrDefault()).FirstOrDefault(t => t != null);
                var after = siblings.Skip(at + 1).Select(s => LabelsOf(s).FirstOrDefault()).FirstOrDefault(t => t != null);
                if ((before ?? after) != null)
                    return before ?? after;
            }

            return null;
        }

        private static IEnumerable<string> LabelsOf(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible || element is InputView || element is Page)
                return Enumerable.Empty<string>();
            if (element is Label label)
                return new[] { Clean(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text) }.Where(t => t != null);
            return ((IElementController)element).LogicalChildren.SelectMany(LabelsOf);
        }

        /// <summary>What names an element without text: its accessibility name, x:Name, AutomationId, or its image's file name.</summary>
        private static string Name(Element element) =>
            Clean(AutomationProperties.GetName(element)) ?? Clean(element.StyleId) ?? Clean(element.AutomationId)
            ?? ((element as ImageButton)?.Source ?? (element as Image)?.Source ?? ((IElementController)element).LogicalChildren.OfType<Image>().FirstOrDefault()?.Source) switch
            {
                FileImageSource file => Path.GetFileNameWithoutExtension(file.File),
                _ => null,
            };

        private static string Describe(Intent intent)
        {
            var data = intent.Data?.ToString();
            if (intent.Action == "android.intent.action.DIAL" || data?.StartsWith("tel:") == true)
                return "dialler: " + data;
            if (intent.Type == "application/pdf" || data?.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) == true)
                return "PDF viewer: " + (new Uri(data) is { IsFile: true } file && new FileInfo(file.LocalPath) is { Exists: true } pdf
                    ? pdf.Name + " (" + pdf.Length + " bytes)" : data);
            if (data?.StartsWith("market:") == true || data?.Contains("play.google.com/store") == true)
                return "store: " + data;
            if (intent.Action == "android.content.pm.action.REQUEST_PERMISSIONS")
                return "permission prompt";
            if (intent.Action?.StartsWith("android.settings.") == true)
                return "settings: " + intent.Action + (data != null ? " " + data : "");
            if (intent.Action == Intent.ActionView && data?.StartsWith("http") == true)
                return "browser: " + data;
            return "other app: " + intent;
        }

        private static string Transform(string text, TextTransform transform) =>
            text == null ? null : transform == TextTransform.Uppercase ? text.ToUpperInvariant() : transform == TextTransform.Lowercase ? text.ToLowerInvariant() : text;

        private static string Format(object value) => value switch
        {
            double d => d.ToString("0.##", CultureInfo.InvariantCulture),
            DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };

        internal static string Clean(string text)
        {
            var clean = text == null ? null : Regex.Replace(text, @"\s+", " ").Trim();
            return string.IsNullOrEmpty(clean) ? null : clean;
        }
    }
}
