/*
 * Builds the recharges view in code, swapping an offline notice for a refreshable, filterable
 * charges list through view-model bindings.
 */
using CommunityToolkit.Maui.Converters;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class Recharges : ContentView
{
    private Recharges WallboxRechargesView;

    private void InitializeComponent()
    {
        WallboxRechargesView = this;
        Padding = new Thickness(10);
        BackgroundColor = Colors.White;

        Resources.Add("AllTrueConverter", new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All });

        var rootGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star) },
            RowSpacing = 10
        };

        var offlineLayout = new StackLayout
        {
            Padding = new Thickness(10, 0),
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center
        };
        offlineLayout.SetBinding(IsVisibleProperty, new Binding("BaseVm.IsOffline"));

        var offlineImage = new Image
        {
            Margin = new Thickness(0),
            Aspect = Aspect.AspectFit,
            HeightRequest = 64,
            Source = ImageSource.FromFile("nowifi")
        };
        offlineLayout.Children.Add(offlineImage);

        var offlineTitle = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center,
            TextColor = (Color)FindResource("PrilalinBlack")
        };
        offlineTitle.SetBinding(Label.TextProperty, new Binding("[NoInternetConnection]", source: Localizator.Instance));
        offlineLayout.Children.Add(offlineTitle);

        var offlineMessage = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap
        };
        offlineMessage.SetBinding(Label.TextProperty, new Binding("[NoInternetConnectionForCharges]", source: Localizator.Instance));
        offlineLayout.Children.Add(offlineMessage);

        rootGrid.Children.Add(offlineLayout);

        var inverseBooleanConverter = (IValueConverter)FindResource("InverseBooleanConverter");

        var onlineGrid = new Grid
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
        onlineGrid.SetBinding(IsVisibleProperty, new Binding("BaseVm.IsOffline", converter: inverseBooleanConverter));

        var toolbarGrid = new Grid
        {
            Margin = new Thickness(10),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions = { new RowDefinition(GridLength.Auto) }
        };
        Grid.SetRow(toolbarGrid, 0);

        var actionsLayout = new HorizontalStackLayout { Spacing = 10 };
        Grid.SetColumn(actionsLayout, 0);

        var filterButton = new Button
        {
            HorizontalOptions = LayoutOptions.Start,
            ImageSource = ImageSource.FromFile("ico_filter.png"),
            Style = (Style)FindResource("smallButton")
        };
        filterButton.SetBinding(Button.CommandProperty, new Binding("OpenFilterPopupCommand"));
        filterButton.SetBinding(IsVisibleProperty, new Binding("IsSelectionMode", converter: inverseBooleanConverter));
        filterButton.SetBinding(Button.TextProperty, new Binding("[Filter]", source: Localizator.Instance));
        actionsLayout.Children.Add(filterButton);

        var resetButton = new Button
        {
            Style = (Style)FindResource("labelButtonWarning")
        };
        resetButton.SetBinding(Button.CommandProperty, new Binding("ClearFilterCommand"));
        resetButton.SetBinding(Button.TextProperty, new Binding("[Reset]", source: Localizator.Instance));
        resetButton.SetBinding(IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)FindResource("AllTrueConverter"),
            Bindings =
            {
                new Binding("IsFilterMode"),
                new Binding("IsSelectionMode", converter: inverseBooleanConverter)
            }
        });
        actionsLayout.Children.Add(resetButton);

        var cancelButton = new Button
        {
            Style = (Style)FindResource("labelButton")
        };
        cancelButton.SetBinding(Button.CommandProperty, new Binding("UndoSelectionCommand"));
        cancelButton.SetBinding(IsVisibleProperty, new Binding("IsSelectionMode"));
        cancelButton.SetBinding(Button.TextProperty, new Binding("[Cancel]", source: Localizator.Instance));
        actionsLayout.Children.Add(cancelButton);

        toolbarGrid.Children.Add(actionsLayout);

        var selectAllLayout = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.End,
            Spacing = 10
        };
        Grid.SetColumn(selectAllLayout, 1);

        var selectAllLabel = new Label
        {
            TextColor = (Color)FindResource("PrilalinBlack"),
            VerticalOptions = LayoutOptions.Center
        };
        selectAllLabel.SetBinding(IsVisibleProperty, new Binding("IsSelectionMode"));
        selectAllLabel.SetBinding(Label.TextProperty, new Binding("SelectDeselectAllText"));
        selectAllLayout.Children.Add(selectAllLabel);

        var selectAllCheckBox = new CheckBox
        {
            Margin = new Thickness(10, 0),
            HorizontalOptions = LayoutOptions.Center,
            Color = (Color)FindResource("PrilalinBlue")
        };
        selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("AllSelected"));
        selectAllCheckBox.SetBinding(IsVisibleProperty, new Binding("IsSelectionMode"));
        selectAllLayout.Children.Add(selectAllCheckBox);

        toolbarGrid.Children.Add(selectAllLayout);
        onlineGrid.Children.Add(toolbarGrid);

        var listGrid = new Grid
        {
            Padding = new Thickness(0, 0, 0, 20),
            RowDefinitions = { new RowDefinition(GridLength.Star) }
        };
        Grid.SetRow(listGrid, 1);

        var refreshView = new RefreshView();
        Grid.SetRow(refreshView, 0);
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshTransactionsListCommand"));
        refreshView.SetBinding(IsEnabledProperty, new Binding("IsSelectionMode", converter: inverseBooleanConverter));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));

        var transactionsView = new CollectionView
        {
            BackgroundColor = Colors.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ItemTemplate = new DataTemplate(LoadRechargeItemTemplate)
        };
        transactionsView.SetBinding(ItemsView.EmptyViewProperty, new Binding("[UserLabelNoChargesItem]", source: Localizator.Instance));
        transactionsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SelectableTransactions"));

        refreshView.Content = transactionsView;
        listGrid.Children.Add(refreshView);
        onlineGrid.Children.Add(listGrid);

        var loadMoreButton = new Button
        {
            Margin = new Thickness(10, 0, 10, 10),
            BackgroundColor = (Color)FindResource("PrilalinLightBlue"),
            TextColor = (Color)FindResource("PrilalinBlue")
        };
        Grid.SetRow(loadMoreButton, 2);
        loadMoreButton.SetBinding(Button.CommandProperty, new Binding("LoadMoreChargesCommand"));
        loadMoreButton.SetBinding(IsVisibleProperty, new Binding("CanLoadMore"));
        loadMoreButton.SetBinding(Button.TextProperty, new Binding("[UserLoadMoreCharges]", source: Localizator.Instance));
        onlineGrid.Children.Add(loadMoreButton);

        rootGrid.Children.Add(onlineGrid);

        Content = rootGrid;
    }

    private object FindResource(string key)
    {
        // Checks this view's own resources, such as AllTrueConverter, before the application-wide
        // dictionary.
        if (Resources.TryGetValue(key, out var value))
            return value;

        return Application.Current.Resources[key];
    }
}
