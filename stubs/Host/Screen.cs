// Stand-in for the phone (not a product part): the phone's screen. It prints the page that is
// showing as text, with any alert or popup over it, and carries out what a user does on it.
using System.Collections;
using System.Reflection;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls.Internals;
using CommunityToolkit.Maui.Views;
using ZXing.Net.Maui.Controls;

namespace Host;

public class Screen
{
    private readonly Window window;

    public Screen(Window window)
    {
        this.window = window;
        // MAUI hands a window's alerts to the phone when its page gets a handler and takes them
        // back whenever the page changes; no page gets a handler here, so they are handed over
        // when the window gets its handler and again each time MAUI takes them back.
        var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
        window.HandlerChanged += (_, _) => Reconnect(alerts);
        if (!HarmonyLib.Harmony.HasAnyPatches("host.alerts"))
            new HarmonyLib.Harmony("host.alerts").Patch(alerts.GetType().GetMethod("Unsubscribe"),
                postfix: new HarmonyLib.HarmonyMethod(typeof(Screen).GetMethod(nameof(Reconnect), BindingFlags.Static | BindingFlags.NonPublic)));
        // A hidden picker's dialog opens when the app focuses the picker.
        if (!HarmonyLib.Harmony.HasAnyPatches("host.pickers"))
            new HarmonyLib.Harmony("host.pickers").Patch(typeof(VisualElement).GetMethod(nameof(VisualElement.Focus)),
                postfix: new HarmonyLib.HarmonyMethod(typeof(Screen).GetMethod(nameof(Focused), BindingFlags.Static | BindingFlags.NonPublic)));
    }

    private static void Reconnect(object __instance) => __instance.GetType().GetMethod("Subscribe")!.Invoke(__instance, null);

    /// <summary>The hidden picker whose dialog is open, until an item is picked or the dialog is left.</summary>
    private static Picker _openPicker;

    private static void Focused(VisualElement __instance)
    {
        if (__instance is Picker picker) _openPicker = picker;
    }

    /// <summary>Leaves the open picker's dialog, if it is on the screen.</summary>
    public bool ClosePicker()
    {
        if (_openPicker is null || Items().All(i => i.Element != _openPicker)) return false;
        _openPicker = null;
        return true;
    }

    /// <summary>One thing on the screen a user can see and act on.</summary>
    public record Item(Element Element, string Text, string Kind);

    private readonly List<Dialog> _dialogs = new();

    public record Dialog(string Kind, string Title, string Message, string[] Buttons, TaskCompletionSource<string> Answer);

    public Task<bool> Alert(Page page, AlertArguments args)
    {
        var answer = Show("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray());
        return answer.ContinueWith(t => args.Accept != null && t.Result == args.Accept);
    }

    public Task<string> ActionSheet(Page page, ActionSheetArguments args) =>
        Show("choose", args.Title, null, args.Buttons.Append(args.Destruction).Append(args.Cancel).Where(b => b != null).ToArray());

    public Task<string> Prompt(Page page, PromptArguments args) =>
        Show("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel });

    private Task<string> Show(string kind, string title, string message, string[] buttons)
    {
        var dialog = new Dialog(kind, title, message, buttons, new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously));
        lock (_dialogs) _dialogs.Add(dialog);
        return dialog.Answer.Task;
    }

    public Dialog CurrentDialog
    {
        get { lock (_dialogs) return _dialogs.LastOrDefault(); }
    }

    /// <summary>Answers the dialog on top; for a prompt, "answer OK = text" gives the text.</summary>
    public bool Answer(string button)
    {
        var dialog = CurrentDialog;
        if (dialog is null) return false;
        var (pressed, typed) = Split(button);
        var match = dialog.Buttons.FirstOrDefault(b => Same(b, pressed)) ?? dialog.Buttons.FirstOrDefault(b => Contains(b, pressed));
        if (match is null) return false;
        lock (_dialogs) _dialogs.Remove(dialog);
        dialog.Answer.SetResult(dialog.Kind == "prompt" ? (match == dialog.Buttons[0] ? typed ?? "" : null) : match);
        return true;
    }

    public Page CurrentPage
    {
        get
        {
            var page = window.Page;
            if (page?.Navigation.ModalStack.LastOrDefault() is Page modal) page = modal;
            if (page is not Shell shell) return page;
            // No renderer asks the shell for its content, so the shown section's page is made here.
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
            return shell.CurrentPage ?? shell;
        }
    }

    public Popup CurrentPopup => Popup.OpenPopups.LastOrDefault();

    /// <summary>What a user sees: the popup if one is open, else the page; the dialog on top.</summary>
    public List<Item> Items()
    {
        var items = new List<Item>();
        if (CurrentPopup is { Content: { } content })
            Walk(content, items);
        else if (CurrentPage is { } page)
            Walk(page, items);
        return items;
    }

    public string Render()
    {
        // Rows are made from their templates while rendering: on the UI thread, where their
        // bindings apply at once instead of being queued to it.
        if (window.Dispatcher.IsDispatchRequired)
            return window.Dispatcher.DispatchAsync(Render).GetAwaiter().GetResult();
        var lines = new List<string>();
        var page = CurrentPage;
        lines.Add($"=== {(CurrentPopup is { } popup ? $"popup {popup.GetType().Name}" : $"{page?.GetType().Name} {Title(page)}")} ===");
        if (window.Page is Shell { CurrentItem: { } tabs } && tabs.Items.Count > 1 && CurrentPopup is null)
            lines.Add("tabs: " + string.Join(" | ", tabs.Items.Select(t => t == tabs.CurrentItem ? $"[{t.Title}]" : t.Title)));
        lines.AddRange(Items().Select(i => i.Kind == "label" ? i.Text : $"[{i.Kind}] {i.Text}"));
        if (CurrentDialog is { } d)
            lines.Add($">>> {d.Kind}: {d.Title} | {d.Message} | buttons: {string.Join(", ", d.Buttons)}");
        return string.Join(Environment.NewLine, lines);
    }

    private static string Title(Page page) =>
        page is null ? "" : !string.IsNullOrWhiteSpace(page.Title) ? page.Title : Shell.GetTitleView(page) is { } view ? Texts(view) : "";

    private static string Texts(Element element)
    {
        var items = new List<Item>();
        Walk(element, items);
        return string.Join(" ", items.Where(i => i.Kind != "icon").Select(i => i.Text));
    }

    private static void Walk(Element element, List<Item> items)
    {
        // A picker may hide behind a field that opens the phone's dialog: once opened, it is that dialog.
        if (element is VisualElement { IsVisible: false } and not TimePicker and not DatePicker && element != _openPicker) return;
        switch (element)
        {
            case TimePicker time:
                Add(items, time, time.Time?.ToString(@"hh\:mm"), "time");
                return;
            case DatePicker date:
                Add(items, date, date.Date?.ToString("d"), "time");
                return;
            case Button button:
                Add(items, button, button.Text, "button");
                return;
            case ImageButton image:
                Add(items, image, IconName(image), "icon");
                return;
            case Image picture when picture.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                Add(items, picture, IconName(picture), "icon");
                return;
            case WebView web:
                // No browser draws the page: the address it shows.
                Add(items, web, (web.Source as UrlWebViewSource)?.Url, "web");
                return;
            case Entry entry:
                Add(items, entry, $"{entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}", "entry");
                return;
            case Editor editor:
                Add(items, editor, $"{editor.Placeholder}: {editor.Text}", "entry");
                return;
            case Label label:
                Add(items, label, label.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : label.Text, "label");
                return;
            case Switch sw:
                Add(items, sw, sw.IsToggled ? "on" : "off", "switch");
                return;
            case CheckBox box:
                Add(items, box, box.IsChecked ? "checked" : "unchecked", "checkbox");
                return;
            case RadioButton radio:
                Add(items, radio, $"{(radio.IsChecked ? "(•)" : "( )")} {radio.Content}", "radio");
                break;
            case Picker picker:
                Add(items, picker, $"{picker.Title}: {PickerText(picker, picker.SelectedItem)}", "picker");
                return;
            case CameraBarcodeReaderView:
                Add(items, element, "camera (scan <code>)", "camera");
                return;
            case ItemsView view:
                WalkRows(view, items);
                return;
        }

        var inner = new List<Item>();
        if (element is IVisualTreeElement tree)
            foreach (var child in tree.GetVisualChildren().OfType<Element>())
                Walk(child, inner);
        // A selected segment or tab is told apart by its look only: a user sees which one it is.
        if (element.GetType().GetField("IsSelectedProperty", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is BindableProperty selected
            && element.GetValue(selected) is true)
            Add(items, element, string.Join(" ", inner.Where(i => i.Kind == "label").Select(i => i.Text)), "selected");
        items.AddRange(inner);
    }

    /// <summary>An icon a user taps, named by its image file.</summary>
    private static string IconName(IImageSourcePart image) => Path.GetFileNameWithoutExtension((image.Source as IFileImageSource)?.File);

    private static void Add(List<Item> items, Element element, string text, string kind)
    {
        if (!string.IsNullOrWhiteSpace(text) || kind != "label")
            items.Add(new Item(element, text?.Trim() ?? "", kind));
    }

    /// <summary>No renderer realises a list's rows, so they are made here from its templates.</summary>
    private static void WalkRows(ItemsView view, List<Item> items)
    {
        if (view is StructuredItemsView { Header: { } header } headed)
            WalkPart(view, header, headed.HeaderTemplate, items);
        WalkItems(view, items);
        if (view is StructuredItemsView { Footer: { } footer } footed)
            WalkPart(view, footer, footed.FooterTemplate, items);
    }

    /// <summary>A list's header or footer: a view, or an object shown through its template.</summary>
    private static void WalkPart(ItemsView view, object part, DataTemplate template, List<Item> items)
    {
        var content = part as View ?? template?.CreateContent() as View;
        if (content is null)
        {
            Add(items, view, part.ToString(), "label");
            return;
        }
        if (content != part) content.BindingContext = part;
        if (content.Parent is null) content.Parent = view;
        Walk(content, items);
    }

    private static void WalkItems(ItemsView view, List<Item> items)
    {
        var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        if (source.Count == 0 && view.EmptyView is View empty)
            Walk(empty, items);
        if (source.Count == 0 && view.EmptyView is string emptyText)
            Add(items, view, emptyText, "label");
        foreach (var item in source)
        {
            var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
            if (template?.CreateContent() is not View row)
            {
                Add(items, view, item?.ToString(), "row");
                continue;
            }
            row.BindingContext = item;
            row.Parent = view;
            var rowItems = new List<Item>();
            Walk(row, rowItems);
            items.Add(new Item(row, string.Join(" | ", rowItems.Select(i => i.Kind == "label" ? i.Text : $"[{i.Kind}] {i.Text}")), "row"));
            items.AddRange(rowItems.Where(i => i.Kind != "label"));
        }
    }

    private static string PickerText(Picker picker, object item) =>
        item is null ? "" : picker.ItemDisplayBinding is Binding { Path: { } path and not "." } ? item.GetType().GetProperty(path)?.GetValue(item)?.ToString() : item.ToString();

    // What a user does.

    public bool Tap(string text)
    {
        var items = Items();
        // "tap Update @ URL": the first "Update" after the text "URL", where one text stands several times.
        var at = text.IndexOf(" @ ", StringComparison.Ordinal);
        if (at > 0)
        {
            var near = items.FindIndex(i => Contains(i.Text, text[(at + 3)..]));
            if (near < 0) return false;
            items = items.Skip(near + 1).ToList();
            text = text[..at];
        }
        // A control whose text is exactly the one asked for wins over one whose text only contains it.
        string[] kinds = ["button", "radio", "row", "label", "icon"];
        var item = kinds.Select(k => items.FirstOrDefault(i => i.Kind == k && Same(i.Text, text))).FirstOrDefault(i => i != null)
            ?? kinds.Select(k => Find(items, text, k)).FirstOrDefault(i => i != null);
        // A disabled control, or one within a disabled layout, takes no tap; nor does one within an
        // input-transparent view (the app dims what cannot be edited so).
        if (item is null || item.Element is VisualElement { IsEnabled: false } || Chain(item.Element).Any(e => e is VisualElement { InputTransparent: true }))
            return false;
        switch (item.Element)
        {
            case Button button:
                ((IButton)button).Pressed();
                ((IButton)button).Released();
                ((IButton)button).Clicked();
                return true;
            case RadioButton radio:
                radio.IsChecked = true;
                return true;
            case ImageButton image:
                ((IButton)image).Pressed();
                ((IButton)image).Released();
                ((IButton)image).Clicked();
                return true;
        }
        if (item.Kind == "row")
        {
            if (Descendants(item.Element).FirstOrDefault(TapGesture) != null)
                return true;
            if (item.Element.Parent is SelectableItemsView list)
            {
                list.SelectedItem = item.Element.BindingContext;
                return true;
            }
        }
        // A tappable piece of a label's text.
        if (item.Element is Label { FormattedText: { } formatted } spanned
            && formatted.Spans.FirstOrDefault(x => Contains(x.Text, text) && x.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) is { } span)
        {
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(span.GestureRecognizers.OfType<TapGestureRecognizer>().First(), new object[] { spanned, null });
            return true;
        }
        for (var element = item.Element; element != null; element = element.Parent)
            if (TapGesture(element))
                return true;
        // A radio button without text of its own is named by the label beside it.
        if (item.Kind == "label" && FieldNamed(text, "radio") is RadioButton { IsEnabled: true } named)
        {
            named.IsChecked = true;
            return true;
        }
        return false;
    }

    private static IEnumerable<Element> Descendants(Element element) =>
        new[] { element }.Concat(element is IVisualTreeElement tree
            ? tree.GetVisualChildren().OfType<Element>().SelectMany(Descendants)
            : []);

    private static bool TapGesture(Element element)
    {
        if (element is not View { IsEnabled: true } view) return false;
        // A view may have both (a touch effect and a tap recognizer): a tap reaches both.
        var touch = view.Behaviors.OfType<TouchBehavior>().FirstOrDefault();
        touch?.Tap();
        if (view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap
            && tap.Command?.CanExecute(tap.CommandParameter) != false)
        {
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(tap, new object[] { view, null });
            return true;
        }
        return touch != null;
    }

    public bool Type(string field, string text)
    {
        var entry = FieldNamed(field, "entry") ?? FieldNamed(field, "time");
        switch (entry)
        {
            case TimePicker time when TimeSpan.TryParse(text, out var picked):
                time.Time = picked;
                return true;
            case DatePicker date when DateTime.TryParse(text, out var day):
                date.Date = day;
                return true;
            case Entry e:
                e.Text = text;
                ((IEntry)e).Completed();
                return true;
            case Editor editor:
                editor.Text = text;
                return true;
        }
        return false;
    }

    public bool Toggle(string text)
    {
        switch (FieldNamed(text, "switch") ?? FieldNamed(text, "checkbox"))
        {
            case Switch { IsEnabled: true } sw:
                sw.IsToggled = !sw.IsToggled;
                return true;
            case CheckBox { IsEnabled: true } box:
                box.IsChecked = !box.IsChecked;
                return true;
        }
        return false;
    }

    public bool Pick(string field, string value)
    {
        if (FieldNamed(field, "picker") is not Picker picker) return false;
        var items = (picker.ItemsSource?.Cast<object>() ?? picker.Items).ToList();
        var index = items.FindIndex(i => Same(PickerText(picker, i), value));
        if (index < 0) index = items.FindIndex(i => Contains(PickerText(picker, i), value));
        if (index < 0) return false;
        picker.SelectedIndex = index;
        if (picker == _openPicker) _openPicker = null;
        return true;
    }

    public bool Scan(string code)
    {
        if (Items().FirstOrDefault(i => i.Kind == "camera")?.Element is not CameraBarcodeReaderView camera) return false;
        camera.Detect(code);
        return true;
    }

    /// <summary>A tab of the shell's tab bar, or of a tab view on the page.</summary>
    public bool Tab(string title)
    {
        if (window.Page is Shell { CurrentItem: { } bar } shell && bar.Items.FirstOrDefault(t => Same(t.Title, title)) is { } tab)
        {
            shell.CurrentItem = tab;
            return true;
        }
        return Tap(title);
    }

    /// <summary>The field of that kind whose placeholder, title or label before it names it.</summary>
    private Element FieldNamed(string name, string kind)
    {
        var items = Items();
        var exact = items.FirstOrDefault(i => i.Kind == kind && (Same(i.Text.Split(':')[0], name) || Same(i.Text, name)));
        if (exact != null) return exact.Element;
        // Else the field of that kind nearest to the label that names it, after it first.
        var label = items.FindIndex(i => i.Kind != kind && Contains(i.Text, name));
        if (label >= 0)
        {
            var after = items.FindIndex(label, i => i.Kind == kind);
            var before = items.FindLastIndex(label, i => i.Kind == kind);
            // One that shares a deeper layout with the label (the label's own field set) wins.
            int Shared(int i) => Chain(items[i].Element).Intersect(Chain(items[label].Element)).Count();
            if (after >= 0 && before >= 0 && Shared(after) != Shared(before))
                return items[Shared(after) > Shared(before) ? after : before].Element;
            // Equally near, the one in the label's own layout (a check box left of its text).
            bool Beside(int i) => items[i].Element.Parent == items[label].Element.Parent;
            var nearest = after < 0 ? before : before < 0 || after - label < label - before ? after
                : after - label > label - before || Beside(before) && !Beside(after) ? before : after;
            if (nearest >= 0) return items[nearest].Element;
        }
        return items.FirstOrDefault(i => i.Kind == kind && Contains(i.Text, name))?.Element;
    }

    private static IEnumerable<Element> Chain(Element element)
    {
        for (; element != null; element = element.Parent)
            yield return element;
    }

    private static Item Find(List<Item> items, string text, string kind) =>
        items.FirstOrDefault(i => i.Kind == kind && Same(i.Text, text))
        ?? items.FirstOrDefault(i => i.Kind == kind && Contains(i.Text, text));

    private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    private static bool Contains(string a, string b) => a?.Contains(b.Trim(), StringComparison.OrdinalIgnoreCase) == true;

    public static (string, string) Split(string text)
    {
        var i = text.IndexOf('=');
        return i < 0 ? (text.Trim(), null) : (text[..i].Trim(), text[(i + 1)..].Trim());
    }
}
