/*
 * Builds in code an offline notice, a filter and selection toolbar, and a pull-to-refresh
 * transaction list that loads more near its end, all bound to the constructor's UserViewModel.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Messaging;

using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Features.User.ContentViews;

/// <summary>
/// Represents the Recharges view.
/// </summary>
public partial class Recharges : ContentView
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Recharges"/> class.
	/// </summary>
	/// <param name="viewModel">The view model.</param>
	public Recharges(UserViewModel viewModel)
	{
		InitializeComponent();
		// The name-based bindings made above resolve only once this context is set.
		BindingContext = viewModel;
	}

	/// <summary>
	/// Builds the layout of the view and binds it to the <see cref="UserViewModel"/>.
	/// </summary>
	private void InitializeComponent()
	{
		var invertedBoolConverter = new InvertedBoolConverter();

		var offlineLabel = new Label();
		offlineLabel.SetBinding(IsVisibleProperty, nameof(UserViewModel.IsOffline));

		var filterButton = new Button();
		filterButton.SetBinding(IsEnabledProperty, new Binding(nameof(UserViewModel.IsOffline), converter: invertedBoolConverter));
		filterButton.SetBinding(Button.CommandProperty, nameof(UserViewModel.OpenFilterPopupCommand));
		filterButton.SetBinding(IsVisibleProperty, new Binding(nameof(UserViewModel.IsSelectionMode), converter: invertedBoolConverter));

		var clearFilterButton = new Button();
		clearFilterButton.SetBinding(Button.CommandProperty, nameof(UserViewModel.ClearFilterCommand));

		var undoSelectionButton = new Button();
		undoSelectionButton.SetBinding(Button.CommandProperty, nameof(UserViewModel.UndoSelectionCommand));
		undoSelectionButton.SetBinding(IsVisibleProperty, nameof(UserViewModel.IsSelectionMode));

		var selectDeselectAllLabel = new Label { VerticalOptions = LayoutOptions.Center };
		selectDeselectAllLabel.SetBinding(Label.TextProperty, nameof(UserViewModel.SelectDeselectAllText));

		var selectAllCheckBox = new CheckBox();
		selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(UserViewModel.AllSelected), BindingMode.TwoWay);

		var selectAllLayout = new HorizontalStackLayout
		{
			Children = { selectDeselectAllLabel, selectAllCheckBox }
		};
		selectAllLayout.SetBinding(IsVisibleProperty, nameof(UserViewModel.IsSelectionMode));

		clearFilterButton.SetBinding(IsVisibleProperty, new Binding(nameof(UserViewModel.IsSelectionMode), converter: invertedBoolConverter));

		var toolbar = new HorizontalStackLayout
		{
			Children = { filterButton, clearFilterButton, undoSelectionButton, selectAllLayout }
		};

		var loadMoreIndicator = new ActivityIndicator { IsRunning = true };
		loadMoreIndicator.SetBinding(IsVisibleProperty, nameof(UserViewModel.CanLoadMore));

		var transactionsList = new CollectionView
		{
			RemainingItemsThreshold = 1,
			Footer = loadMoreIndicator
		};
		transactionsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(UserViewModel.SelectableTransactions));
		transactionsList.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, nameof(UserViewModel.LoadMoreChargesCommand));

		var refreshView = new RefreshView { Content = transactionsList };
		refreshView.SetBinding(RefreshView.CommandProperty, nameof(UserViewModel.RefreshTransactionsListCommand));
		refreshView.SetBinding(IsEnabledProperty, new Binding(nameof(UserViewModel.IsSelectionMode), converter: invertedBoolConverter));
		refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(UserViewModel.IsRefreshing), BindingMode.TwoWay);

		var grid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star)
			}
		};
		grid.Add(offlineLabel, 0, 0);
		grid.Add(toolbar, 0, 1);
		grid.Add(refreshView, 0, 2);

		Content = grid;
	}
}
