/*
 * Builds the recharges view in code: an offline notice bound to IsOffline, otherwise a
 * filter/selection header, a pull-to-refresh transaction list and a load-more button, with texts
 * taken from the localizator.
 */
using System;
using CommunityToolkit.Maui.Converters;
using prilalin.lorremex.Localizations;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.User.ContentViews
{
    public partial class Recharges : ContentView
    {
        /// <summary>
        /// The converter "AllTrueConverter" is added to Resources before the reset button is built,
        /// so GetResource finds it locally when that button's visibility binding is created.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("RechargesView", this);
            if (StyleId == null)
            {
                StyleId = "RechargesView";
            }

            Resources.Add("AllTrueConverter", new VariableMultiValueConverter { ConditionType = MultiBindingCondition.All });

            var localizator = Localizator.Instance;
            var inverseBoolean = GetResource<IValueConverter>("InverseBooleanConverter");

            var rootGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star)),
                RowSpacing = 10d
            };

            var offlinePanel = new StackLayout
            {
                Padding = new Thickness(10d, 0d),
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(offlinePanel, 0);
            offlinePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOffline"));

            var offlineImage = new Image
            {
                Margin = new Thickness(0d),
                Aspect = Aspect.AspectFit,
                HeightRequest = 64d,
                Source = ImageSource.FromFile("nowifi")
            };
            offlinePanel.Children.Add(offlineImage);

            var offlineTitle = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = GetResource<Color>("PrilalinBlack")
            };
            offlineTitle.SetBinding(Label.TextProperty, new Binding("[NoInternetConnection]", source: localizator));
            offlinePanel.Children.Add(offlineTitle);

            var offlineMessage = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            offlineMessage.SetBinding(Label.TextProperty, new Binding("[NoInternetConnectionForCharges]", source: localizator));
            offlinePanel.Children.Add(offlineMessage);

            rootGrid.Children.Add(offlinePanel);

            var contentGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)),
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto)),
                RowSpacing = 10d
            };
            Grid.SetRow(contentGrid, 1);
            contentGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOffline", converter: inverseBoolean));

            var headerGrid = new Grid
            {
                Margin = new Thickness(10d),
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto))
            };
            Grid.SetRow(headerGrid, 0);

            var actionsPanel = new HorizontalStackLayout { Spacing = 10d };
            Grid.SetColumn(actionsPanel, 0);

            var filterButton = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                ImageSource = ImageSource.FromFile("ico_filter.png"),
                Style = GetResource<Style>("smallButton")
            };
            filterButton.SetBinding(Button.CommandProperty, new Binding("OpenFilterPopupCommand"));
            filterButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectionMode", converter: inverseBoolean));
            filterButton.SetBinding(Button.TextProperty, new Binding("[Filter]", source: localizator));
            actionsPanel.Children.Add(filterButton);

            var resetButton = new Button
            {
                BackgroundColor = GetResource<Color>("PrilalinDanger"),
                Style = GetResource<Style>("labelButtonWarning")
            };
            resetButton.SetBinding(Button.CommandProperty, new Binding("ClearFilterCommand"));
            resetButton.SetBinding(Button.TextProperty, new Binding("[Reset]", source: localizator));
            var resetVisibility = new MultiBinding { Converter = GetResource<IMultiValueConverter>("AllTrueConverter") };
            resetVisibility.Bindings.Add(new Binding("IsFilterMode"));
            resetVisibility.Bindings.Add(new Binding("IsSelectionMode", converter: inverseBoolean));
            resetButton.SetBinding(VisualElement.IsVisibleProperty, resetVisibility);
            actionsPanel.Children.Add(resetButton);

            var cancelButton = new Button { Style = GetResource<Style>("labelButton") };
            cancelButton.SetBinding(Button.CommandProperty, new Binding("UndoSelectionCommand"));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectionMode"));
            cancelButton.SetBinding(Button.TextProperty, new Binding("[Cancel]", source: localizator));
            actionsPanel.Children.Add(cancelButton);

            headerGrid.Children.Add(actionsPanel);

            var selectionPanel = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Spacing = 10d
            };
            Grid.SetColumn(selectionPanel, 1);

            var selectAllLabel = new Label
            {
                TextColor = GetResource<Color>("PrilalinBlack"),
                VerticalOptions = LayoutOptions.Center
            };
            selectAllLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectionMode"));
            selectAllLabel.SetBinding(Label.TextProperty, new Binding("SelectDeselectAllText"));
            selectionPanel.Children.Add(selectAllLabel);

            var selectAllCheckBox = new CheckBox
            {
                Margin = new Thickness(10d, 0d),
                HorizontalOptions = LayoutOptions.Center,
                Color = GetResource<Color>("PrilalinBlue")
            };
            selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("AllSelected"));
            selectAllCheckBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelectionMode"));
            selectionPanel.Children.Add(selectAllCheckBox);

            headerGrid.Children.Add(selectionPanel);
            contentGrid.Children.Add(headerGrid);

            var listGrid = new Grid
            {
                Padding = new Thickness(0d, 0d, 0d, 20d),
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star))
            };
            Grid.SetRow(listGrid, 1);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshTransactionsListCommand"));
            refreshView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsSelectionMode", converter: inverseBoolean));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));

            var transactionsView = new CollectionView
            {
                BackgroundColor = Colors.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            transactionsView.SetBinding(ItemsView.EmptyViewProperty, new Binding("[UserLabelNoChargesItem]", source: localizator));
            transactionsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SelectableTransactions"));

            refreshView.Content = transactionsView;
            listGrid.Children.Add(refreshView);
            contentGrid.Children.Add(listGrid);

            var loadMoreButton = new Button
            {
                Margin = new Thickness(10d, 0d, 10d, 10d),
                BackgroundColor = GetResource<Color>("PrilalinLightBlue"),
                TextColor = GetResource<Color>("PrilalinBlue")
            };
            Grid.SetRow(loadMoreButton, 2);
            loadMoreButton.SetBinding(Button.CommandProperty, new Binding("LoadMoreChargesCommand"));
            loadMoreButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanLoadMore", BindingMode.OneWay));
            loadMoreButton.SetBinding(Button.TextProperty, new Binding("[UserLoadMoreCharges]", source: localizator));
            contentGrid.Children.Add(loadMoreButton);

            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Checks this view's resources first, then the application's; a missing key yields
        /// default, such as null for a Style, and a value of the wrong type makes the cast throw.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            return default;
        }
    }
}
