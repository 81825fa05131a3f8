/*
 * Builds the recharges view in code: an offline notice and an online toolbar, refreshable
 * transaction list and load-more button, each bound to binding-context properties and commands,
 * with localized texts.
 */
using prilalin.lorremex.Localizations;
using CommunityToolkit.Maui.Converters;
using BindingExtension = Microsoft.Maui.Controls.Xaml.BindingExtension;

namespace prilalin.lorremex.Features.Network.ContentViews;

public partial class Recharges : ContentView
{
    private Recharges NetworkRechargesView;

    /// <summary>
    /// Binds through the localizator's indexer, so the key becomes the path "[key]".
    /// </summary>
    private static Binding Localized(string key) => new Binding($"[{key}]", source: Localizator.Instance);

    /// <summary>
    /// Looks in the view's own resources first, then the application's; returns null when neither
    /// has the key.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var localValue))
            return localValue;

        object value = null;
        Application.Current?.Resources.TryGetValue(key, out value);
        return value;
    }

    private void InitializeComponent()
    {
        NetworkRechargesView = this;
        StyleId ??= "NetworkRechargesView";

        Resources.Add("AllTrueConverter", new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All });

        var inverseBoolean = (IValueConverter)FindResource("InverseBooleanConverter");

        var root = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            RowSpacing = 10
        };

        // Offline notice
        var offlineView = new StackLayout
        {
            Padding = new Thickness(10, 0),
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center
        };
        offlineView.SetBinding(VisualElement.IsVisibleProperty, "IsOffline");

        offlineView.Children.Add(new Image
        {
            Margin = new Thickness(0),
            Aspect = Aspect.AspectFit,
            HeightRequest = 64,
            Source = ImageSource.FromFile("nowifi")
        });

        var offlineTitle = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center,
            TextColor = (Color)FindResource("PrilalinBlack")
        };
        offlineTitle.SetBinding(Label.TextProperty, Localized("NoInternetConnection"));
        offlineView.Children.Add(offlineTitle);

        var offlineMessage = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap
        };
        offlineMessage.SetBinding(Label.TextProperty, Localized("NoInternetConnectionForCharges"));
        offlineView.Children.Add(offlineMessage);

        root.Children.Add(offlineView);

        // Online content
        var content = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = 10
        };
        content.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOffline", converter: inverseBoolean));

        // Toolbar
        var toolbar = new Grid
        {
            Margin = new Thickness(10),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto) }
        };
        Grid.SetRow(toolbar, 0);

        var leftButtons = new HorizontalStackLayout { Spacing = 10 };
        Grid.SetColumn(leftButtons, 0);

        var filterButton = new Button
        {
            HorizontalOptions = LayoutOptions.Start,
            ImageSource = ImageSource.FromFile("ico_filter.png"),
            Style = (Style)FindResource("smallButton")
        };
        filterButton.SetBinding(Button.CommandProperty, "OpenFilterPopupCommand");
        filterButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectionMode", converter: inverseBoolean));
        filterButton.SetBinding(Button.TextProperty, Localized("Filter"));
        leftButtons.Children.Add(filterButton);

        var resetButton = new Button
        {
            Style = (Style)FindResource("labelButtonWarning")
        };
        resetButton.SetBinding(Button.CommandProperty, "ClearFilterCommand");
        resetButton.SetBinding(Button.TextProperty, Localized("Reset"));
        resetButton.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)Resources["AllTrueConverter"],
            Bindings =
            {
                new Binding("IsFilterMode"),
                new Binding("IsSelectionMode", converter: inverseBoolean)
            }
        });
        leftButtons.Children.Add(resetButton);

        var cancelButton = new Button
        {
            Style = (Style)FindResource("labelButton")
        };
        cancelButton.SetBinding(Button.CommandProperty, "UndoSelectionCommand");
        cancelButton.SetBinding(VisualElement.IsVisibleProperty, "IsSelectionMode");
        cancelButton.SetBinding(Button.TextProperty, Localized("Cancel"));
        leftButtons.Children.Add(cancelButton);

        toolbar.Children.Add(leftButtons);

        var selectAllPanel = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.End,
            Spacing = 10
        };
        Grid.SetColumn(selectAllPanel, 1);

        var selectAllLabel = new Label
        {
            TextColor = (Color)FindResource("PrilalinBlack"),
            VerticalOptions = LayoutOptions.Center
        };
        selectAllLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSelectionMode");
        selectAllLabel.SetBinding(Label.TextProperty, "SelectDeselectAllText");
        selectAllPanel.Children.Add(selectAllLabel);

        var selectAllCheckBox = new CheckBox
        {
            Margin = new Thickness(10, 0),
            HorizontalOptions = LayoutOptions.Center,
            Color = (Color)FindResource("PrilalinBlue")
        };
        selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, "AllSelected");
        selectAllCheckBox.SetBinding(VisualElement.IsVisibleProperty, "IsSelectionMode");
        selectAllPanel.Children.Add(selectAllCheckBox);

        toolbar.Children.Add(selectAllPanel);
        content.Children.Add(toolbar);

        // Transactions list
        var listContainer = new Grid
        {
            Padding = new Thickness(0, 0, 0, 20),
            RowDefinitions = { new RowDefinition(GridLength.Star) }
        };
        Grid.SetRow(listContainer, 1);

        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 0);
        refreshView.SetBinding(RefreshView.CommandProperty, "RefreshTransactionsListCommand");
        refreshView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSelectionMode", converter: inverseBoolean));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshingTransactionsList");

        var transactionsList = new CollectionView
        {
            BackgroundColor = Colors.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ItemTemplate = new DataTemplate(CreateTransactionTemplate)
        };
        transactionsList.SetBinding(ItemsView.EmptyViewProperty, Localized("UserLabelNoChargesItem"));
        transactionsList.SetBinding(ItemsView.ItemsSourceProperty, "SelectableTransactions");

        refreshView.Content = transactionsList;
        listContainer.Children.Add(refreshView);
        content.Children.Add(listContainer);

        // Load more
        var loadMoreButton = new Button
        {
            Margin = new Thickness(10, 0, 10, 10),
            BackgroundColor = (Color)FindResource("PrilalinLightBlue"),
            TextColor = (Color)FindResource("PrilalinBlue")
        };
        Grid.SetRow(loadMoreButton, 2);
        loadMoreButton.SetBinding(Button.CommandProperty, "LoadMoreChargesCommand");
        loadMoreButton.SetBinding(VisualElement.IsVisibleProperty, "CanLoadMore");
        loadMoreButton.SetBinding(Button.TextProperty, Localized("UserLoadMoreCharges"));
        content.Children.Add(loadMoreButton);

        root.Children.Add(content);

        Content = root;
    }
}
