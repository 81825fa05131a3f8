// Stand-in for DevExpress.Maui.Controls.TabView (not served here): a Grid with a row of tab headers and,
// below it, the view of the selected tab. Tabs are either TabViewItem children or the ItemsSource items
// (their view from ItemTemplate, which may be a DataTemplateSelector, with the item as BindingContext;
// their header from ItemHeaderTemplate). SelectedItem and SelectedItemIndex are kept in step.
// A host lists the tabs with ItemCount / HeaderViews and selects one by setting SelectedItemIndex.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Controls;

[ContentProperty(nameof(Items))]
public class TabView : Grid
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TabView), propertyChanged: OnItemsSourceChanged);

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TabView), propertyChanged: OnTemplateChanged);

    public static readonly BindableProperty ItemHeaderTemplateProperty =
        BindableProperty.Create(nameof(ItemHeaderTemplate), typeof(DataTemplate), typeof(TabView), propertyChanged: OnHeaderTemplateChanged);

    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(TabView), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

    public static readonly BindableProperty SelectedItemIndexProperty =
        BindableProperty.Create(nameof(SelectedItemIndex), typeof(int), typeof(TabView), 0, BindingMode.TwoWay, propertyChanged: OnSelectedItemIndexChanged);

    public static readonly BindableProperty HeaderPanelBackgroundColorProperty =
        BindableProperty.Create(nameof(HeaderPanelBackgroundColor), typeof(Color), typeof(TabView), propertyChanged: OnHeaderLookChanged);

    public static readonly BindableProperty ItemHeaderTextColorProperty =
        BindableProperty.Create(nameof(ItemHeaderTextColor), typeof(Color), typeof(TabView), propertyChanged: OnHeaderLookChanged);

    public static readonly BindableProperty SelectedItemHeaderTextColorProperty =
        BindableProperty.Create(nameof(SelectedItemHeaderTextColor), typeof(Color), typeof(TabView), propertyChanged: OnHeaderLookChanged);

    public static readonly BindableProperty ItemHeaderFontSizeProperty =
        BindableProperty.Create(nameof(ItemHeaderFontSize), typeof(double), typeof(TabView), 14.0, propertyChanged: OnHeaderLookChanged);

    /// <summary>
    /// Nothing reads this value, so each header keeps its natural width in the stack, whereas the
    /// DevExpress TabView sizes headers from it, as a star share of the header row or as a fixed
    /// width.
    /// </summary>
    public static readonly BindableProperty ItemHeaderWidthProperty =
        BindableProperty.Create(nameof(ItemHeaderWidth), typeof(TabItemLength), typeof(TabView), new TabItemLength(1, true));

    /// <summary>
    /// This property and IsSelectedItemIndicatorVisible are only stored, so no indicator is drawn
    /// under the selected header, whereas the DevExpress TabView draws one in this color while
    /// IsSelectedItemIndicatorVisible is true.
    /// </summary>
    public static readonly BindableProperty SelectedItemIndicatorColorProperty =
        BindableProperty.Create(nameof(SelectedItemIndicatorColor), typeof(Color), typeof(TabView));

    public static readonly BindableProperty IsSelectedItemIndicatorVisibleProperty =
        BindableProperty.Create(nameof(IsSelectedItemIndicatorVisible), typeof(bool), typeof(TabView), true);

    readonly HorizontalStackLayout headerPanel = new();
    readonly ContentView contentHost = new();
    readonly List<View> headerViews = new();
    readonly Dictionary<object, View> itemViews = new(ReferenceEqualityComparer.Instance);

    public TabView()
    {
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowDefinitions.Add(new RowDefinition(GridLength.Star));
        SetRow((BindableObject)contentHost, 1);
        Children.Add(headerPanel);
        Children.Add(contentHost);

        var items = new ObservableCollection<TabViewItem>();
        items.CollectionChanged += (_, e) =>
        {
            foreach (var item in e.NewItems?.OfType<TabViewItem>() ?? [])
            {
                SetInheritedBindingContext(item, BindingContext);
            }
            Refresh();
        };
        Items = items;
    }

    /// <summary>Tabs declared as children in XAML; used when ItemsSource is not set.</summary>
    public IList<TabViewItem> Items { get; }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public DataTemplate ItemHeaderTemplate
    {
        get => (DataTemplate)GetValue(ItemHeaderTemplateProperty);
        set => SetValue(ItemHeaderTemplateProperty, value);
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public int SelectedItemIndex
    {
        get => (int)GetValue(SelectedItemIndexProperty);
        set => SetValue(SelectedItemIndexProperty, value);
    }

    public Color HeaderPanelBackgroundColor
    {
        get => (Color)GetValue(HeaderPanelBackgroundColorProperty);
        set => SetValue(HeaderPanelBackgroundColorProperty, value);
    }

    public Color ItemHeaderTextColor
    {
        get => (Color)GetValue(ItemHeaderTextColorProperty);
        set => SetValue(ItemHeaderTextColorProperty, value);
    }

    public Color SelectedItemHeaderTextColor
    {
        get => (Color)GetValue(SelectedItemHeaderTextColorProperty);
        set => SetValue(SelectedItemHeaderTextColorProperty, value);
    }

    [TypeConverter(typeof(FontSizeConverter))]
    public double ItemHeaderFontSize
    {
        get => (double)GetValue(ItemHeaderFontSizeProperty);
        set => SetValue(ItemHeaderFontSizeProperty, value);
    }

    public TabItemLength ItemHeaderWidth
    {
        get => (TabItemLength)GetValue(ItemHeaderWidthProperty);
        set => SetValue(ItemHeaderWidthProperty, value);
    }

    public Color SelectedItemIndicatorColor
    {
        get => (Color)GetValue(SelectedItemIndicatorColorProperty);
        set => SetValue(SelectedItemIndicatorColorProperty, value);
    }

    public bool IsSelectedItemIndicatorVisible
    {
        get => (bool)GetValue(IsSelectedItemIndicatorVisibleProperty);
        set => SetValue(IsSelectedItemIndicatorVisibleProperty, value);
    }

    /// <summary>Number of tabs.</summary>
    public int ItemCount => CurrentItems().Count;

    /// <summary>The header view of each tab, in order; tapping one selects its tab.</summary>
    public IReadOnlyList<View> HeaderViews => headerViews;

    /// <summary>The view of the selected tab, or null when no tab is selected.</summary>
    public View SelectedContent => contentHost.Content;

    /// <summary>The tab at index: a TabViewItem, or an item of ItemsSource.</summary>
    public object GetItem(int index) => CurrentItems()[index];

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var item in Items)
        {
            SetInheritedBindingContext(item, BindingContext);
        }
    }

    IList CurrentItems() => ItemsSource is null ? (IList)Items : ItemsSource.Cast<object>().ToList();

    void Refresh()
    {
        var items = CurrentItems();

        headerPanel.Children.Clear();
        headerViews.Clear();
        for (var i = 0; i < items.Count; i++)
        {
            var header = CreateHeader(items[i]);
            var index = i;
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedItemIndex = index) });
            headerViews.Add(header);
            headerPanel.Children.Add(header);
        }

        foreach (var gone in itemViews.Keys.Where(k => !items.Contains(k)).ToList())
        {
            itemViews.Remove(gone);
        }

        // The selected item keeps its tab when tabs are added or removed before it.
        var selectedIndex = SelectedItem is null ? -1 : items.IndexOf(SelectedItem);
        if (selectedIndex >= 0 && selectedIndex != SelectedItemIndex)
        {
            SelectedItemIndex = selectedIndex;
            return;
        }
        UpdateSelection();
    }

    View CreateHeader(object item)
    {
        if (item is TabViewItem tab)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(TabViewItem.HeaderText), source: tab));
            label.SetBinding(Label.FontAttributesProperty, new Binding(nameof(TabViewItem.HeaderFontAttributes), source: tab));
            label.SetBinding(Label.PaddingProperty, new Binding(nameof(TabViewItem.HeaderPadding), source: tab));
            return label;
        }

        var template = ItemHeaderTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemHeaderTemplate;
        if (template?.LoadTemplate is not null && template.CreateContent() is View view)
        {
            view.BindingContext = item;
            return view;
        }
        return new Label { Text = item?.ToString() };
    }

    View ViewFor(object item)
    {
        if (item is null)
        {
            return null;
        }
        if (item is TabViewItem tab)
        {
            return tab.Content;
        }
        if (itemViews.TryGetValue(item, out var cached))
        {
            return cached;
        }

        var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
        if (template is null)
        {
            return null;
        }
        var view = template.CreateContent() as View
            ?? throw new InvalidOperationException("TabView.ItemTemplate must create a View.");
        view.BindingContext = item;
        itemViews[item] = view;
        return view;
    }

    void UpdateSelection()
    {
        var items = CurrentItems();
        var index = SelectedItemIndex;
        var item = index >= 0 && index < items.Count ? items[index] : null;

        if (item is not null && !ReferenceEquals(SelectedItem, item))
        {
            SelectedItem = item;
        }

        var view = ViewFor(item);
        if (!ReferenceEquals(contentHost.Content, view))
        {
            contentHost.Content = view;
        }
        UpdateHeaderLook();
    }

    void UpdateHeaderLook()
    {
        headerPanel.BackgroundColor = HeaderPanelBackgroundColor;
        for (var i = 0; i < headerViews.Count; i++)
        {
            if (headerViews[i] is Label label)
            {
                label.TextColor = i == SelectedItemIndex ? SelectedItemHeaderTextColor : ItemHeaderTextColor;
                label.FontSize = ItemHeaderFontSize;
            }
        }
    }

    void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

    static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var tabView = (TabView)bindable;
        if (oldValue is INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= tabView.OnItemsSourceCollectionChanged;
        }
        if (newValue is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += tabView.OnItemsSourceCollectionChanged;
        }
        tabView.itemViews.Clear();
        tabView.Refresh();
    }

    static void OnTemplateChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var tabView = (TabView)bindable;
        tabView.itemViews.Clear();
        tabView.contentHost.Content = null;
        tabView.UpdateSelection();
    }

    static void OnHeaderTemplateChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).Refresh();

    static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var tabView = (TabView)bindable;
        var index = newValue is null ? -1 : tabView.CurrentItems().IndexOf(newValue);
        if (index < 0)
        {
            // Not one of the tabs (or null): the selected tab stays, and SelectedItem goes back to it.
            tabView.UpdateSelection();
        }
        else if (index != tabView.SelectedItemIndex)
        {
            tabView.SelectedItemIndex = index;
        }
    }

    static void OnSelectedItemIndexChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).UpdateSelection();

    static void OnHeaderLookChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).UpdateHeaderLook();
}
