/*
 * Builds the whole station network page in code rather than markup, inside the constructor. It
 * sets page-level look and behaviour first, then builds one tree: a content view holding a
 * vertical stack with a title bar, an empty top stack and a bottom stack. The bottom stack holds a
 * header with three action buttons, a network-name entry, a junk-maintenance checkbox and the
 * entity tabs. Bindings name members of NetworkViewModel only as path strings, so they resolve
 * against whatever binding context the page inherits at runtime. Only after the tree is complete
 * are the navigation button, its label and the root view handed to the page's own members.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core.Extensions;
using prilalin.lorremex.Components;
using prilalin.lorremex.Components.Buttons;
using prilalin.lorremex.Components.Entries;
using prilalin.lorremex.Extensions;
using prilalin.lorremex.Features.Network.Partials.Components;
using prilalin.lorremex.Features.Network.Partials.Entities.Commissioned;
using prilalin.lorremex.Features.Network.Partials.Entities.Maintenances;
using prilalin.lorremex.Features.Network.Partials.Entities.Trace;
using prilalin.lorremex.Features.Network.Partials.Entities.Transactions;
using prilalin.lorremex.Features.Network.Partials.Entities.Wallboxes;
using prilalin.lorremex.services.Navigation;
using prilalin.vellevo.Domain.Enum;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Layouts;
using ILogger = Serilog.ILogger;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
    public NetworkPage()
    {
        #region InitializeComponent

        // Gives 20 units of space on the left and right and none on the top and bottom.
        Padding = new Thickness(20, 0);
        BackgroundColor = global::prilalin.lorremex.common.Colors.MaWhite;
        SetValue(BasePage.BlockSwipeBackProperty, true);
        // A dynamic resource looks up the style by key at runtime and re-applies it if that
        // resource changes later.
        SetDynamicResource(StyleProperty, "GeneralContentPageStyle");

        // MainContentView
        var _MainContentView = new ContentView();
        // Attached values on the content view are markers for the base page types to read. The top
        // margin of (0, 10) means 10 units above and below, with none at the sides.
        _MainContentView.SetValue(BasePage.NeedsKeyboardSyncingProperty, true);
        _MainContentView.SetValue(BasePage.CanScrollProperty, true);
        _MainContentView.SetValue(MaContentPage.TopContentMarginProperty, new Thickness(0, 10));

        // MainContentView.Content
        var _VerticalStackLayout = new VerticalStackLayout();
        // The stack is the view's single child, so the order of the Add calls below sets the
        // vertical order: title bar, top view, bottom layout.
        _MainContentView.Content = _VerticalStackLayout;

        // VerticalStackLayout.Content
        var _TitleBar = new MaTitleBarView();
        _VerticalStackLayout.Add(_TitleBar);
        _TitleBar.HorizontalOptions = LayoutOptions.Fill;
        _TitleBar.SetValue(MaTitleBarView.TopTitleProperty, "STATIONS");

        // TitleBar.ActionsContent
        var _NavButton = new MaAppSoftMenuButton();
        // The menu button fills the title bar's action slot, pinned to the end and the top.
        _TitleBar.ActionsContent = _NavButton;
        _NavButton.HorizontalOptions = LayoutOptions.End;
        _NavButton.VerticalOptions = LayoutOptions.Start;
        // The right padding of -20 has the same size as the page's horizontal padding of 20,
        // applied the other way.
        _NavButton.Padding = new Thickness(0, 0, -20, 0);
        _NavButton.Margin = new Thickness(0, 5, 0, 5);

        // TitleBar.ActionsContent.Content
        var _NavLabel = new MaRegularLabel();
        // The label gets no text in this constructor.
        _NavButton.Content = _NavLabel;
        _NavLabel.HorizontalOptions = LayoutOptions.Center;
        _NavLabel.VerticalOptions = LayoutOptions.Center;

        // VerticalStackLayout.Content
        var _TopView = new StackLayout();
        _VerticalStackLayout.Add(_TopView);
        _TopView.SetValue(VisualElement.BackgroundColorProperty, global::prilalin.lorremex.common.Colors.MaWhite);
        _TopView.Padding = new Thickness(0, 10, 0, 0);
        _TopView.Spacing = 25;

        // VerticalStackLayout.Content
        var _BottomLayout = new StackLayout();
        // The bottom stack spaces its children 25 apart. The header's 17-unit bottom margin adds
        // to that, giving 42 units between the header and the name entry.
        _VerticalStackLayout.Add(_BottomLayout);
        _BottomLayout.BackgroundColor = global::prilalin.lorremex.common.Colors.MaWhite;
        _BottomLayout.Spacing = 25;

        // BottomLayout.Children
        var _NetworkEntityHeader = new NetworkEntityHeader();
        _BottomLayout.Add(_NetworkEntityHeader);
        _NetworkEntityHeader.HorizontalOptions = LayoutOptions.Fill;
        _NetworkEntityHeader.Margin = new Thickness(0, 0, 0, 17);

        // NetworkEntityHeader.ButtonsContent
        var _HorizontalStackLayout = new HorizontalStackLayout();
        // The buttons sit at the end of the header, 10 apart. From left to right they are add,
        // start selection and share.
        _NetworkEntityHeader.ButtonsContent = _HorizontalStackLayout;
        _HorizontalStackLayout.HorizontalOptions = LayoutOptions.End;
        _HorizontalStackLayout.Spacing = 10;

        // ButtonsContent.Children
        var _MaButtonMedium = new MaButtonMedium();
        _HorizontalStackLayout.Add(_MaButtonMedium);
        _MaButtonMedium.ButtonText = "Add charge point";
        _MaButtonMedium.NormalBorderColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaButtonMedium.NormalButtonColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaButtonMedium.NormalTextColor = global::prilalin.lorremex.common.Colors.MaWhite;
        _MaButtonMedium.OutlineBorderColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaButtonMedium.OutlineTextColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaButtonMedium.PressedBorderColor = global::prilalin.lorremex.common.Colors.MaBlue2;
        _MaButtonMedium.PressedButtonColor = global::prilalin.lorremex.common.Colors.MaBlue2;
        _MaButtonMedium.PressedTextColor = global::prilalin.lorremex.common.Colors.MaWhite;
        // The add button runs the create-wallbox command and is hidden whenever CanAddWallbox is
        // false. The other two buttons have no visibility binding.
        _MaButtonMedium.SetBinding(MaButtonMedium.CommandProperty, nameof(NetworkViewModel.OpenCreateNewWallboxPageCommand));
        _MaButtonMedium.SetBinding(VisualElement.IsVisibleProperty, nameof(NetworkViewModel.CanAddWallbox));

        // ButtonsContent.Children
        var _MaMediumOutlineSemiBoldButton = new MaButtonMedium();
        _HorizontalStackLayout.Add(_MaMediumOutlineSemiBoldButton);
        _MaMediumOutlineSemiBoldButton.ButtonText = "Start selection";
        _MaMediumOutlineSemiBoldButton.NormalBorderColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaMediumOutlineSemiBoldButton.NormalButtonColor = global::prilalin.lorremex.common.Colors.MaWhite;
        _MaMediumOutlineSemiBoldButton.NormalTextColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaMediumOutlineSemiBoldButton.OutlineBorderColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaMediumOutlineSemiBoldButton.OutlineTextColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _MaMediumOutlineSemiBoldButton.PressedBorderColor = global::prilalin.lorremex.common.Colors.MaBlue2;
        _MaMediumOutlineSemiBoldButton.PressedButtonColor = global::prilalin.lorremex.common.Colors.MaWhite;
        _MaMediumOutlineSemiBoldButton.PressedTextColor = global::prilalin.lorremex.common.Colors.MaBlue2;
        _MaMediumOutlineSemiBoldButton.SetBinding(MaButtonMedium.CommandProperty, nameof(NetworkViewModel.StartSelectionCommand));

        // ButtonsContent.Children
        var _BatterySmallSemiboldButton = new MaButtonSmall();
        _HorizontalStackLayout.Add(_BatterySmallSemiboldButton);
        _BatterySmallSemiboldButton.ButtonText = "Share Transactions";
        _BatterySmallSemiboldButton.NormalBorderColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _BatterySmallSemiboldButton.NormalButtonColor = global::prilalin.lorremex.common.Colors.MaWhite;
        _BatterySmallSemiboldButton.NormalTextColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _BatterySmallSemiboldButton.OutlineBorderColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _BatterySmallSemiboldButton.OutlineTextColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _BatterySmallSemiboldButton.PressedBorderColor = global::prilalin.lorremex.common.Colors.MaBlue2;
        _BatterySmallSemiboldButton.PressedButtonColor = global::prilalin.lorremex.common.Colors.MaWhite;
        _BatterySmallSemiboldButton.PressedTextColor = global::prilalin.lorremex.common.Colors.MaBlue2;
        _BatterySmallSemiboldButton.SetBinding(MaButtonSmall.CommandProperty, nameof(NetworkViewModel.ShareTransactionsCommand));

        // BottomLayout.Children
        var _NetworkNameEntry = new MaEntry();
        _BottomLayout.Add(_NetworkNameEntry);
        // The converter flips DisableContent, so the entry is disabled while DisableContent is
        // true.
        _NetworkNameEntry.SetBinding(BaseView.IsEnabledProperty, nameof(NetworkViewModel.DisableContent), BindingMode.Default, new InvertedBoolConverter());
        _NetworkNameEntry.Title = "Network Name";
        _NetworkNameEntry.TitleColor = global::prilalin.lorremex.common.Colors.MaDarkBlue;
        _NetworkNameEntry.Placeholder = "Network Name";
        _NetworkNameEntry.ReturnType = ReturnType.Done;
        _NetworkNameEntry.EntryHorizontalOptions = LayoutOptions.Fill;
        // The dotted path walks from NetworkDto through NetworkAttributeDto to DisplayName. TwoWay
        // writes the user's edits back to DisplayName. If either object along the path is null,
        // the path cannot reach DisplayName.
        _NetworkNameEntry.SetBinding(MaEntry.TextProperty, "NetworkDto.NetworkAttributeDto.DisplayName", BindingMode.TwoWay);

        // BottomLayout.Children
        var _NetworkEntityMaintenanceCheckboxEntry = new NetworkEntityCheckboxEntry();
        _BottomLayout.Add(_NetworkEntityMaintenanceCheckboxEntry);
        // TwoWay makes a tap on the checkbox write straight into IsJunkMaintenance.
        _NetworkEntityMaintenanceCheckboxEntry.SetBinding(NetworkEntityCheckboxEntry.IsCheckedProperty, nameof(NetworkViewModel.IsJunkMaintenance), BindingMode.TwoWay);
        _NetworkEntityMaintenanceCheckboxEntry.TextNetworkEntityMaintenanceCheckboxEntry = "Is junk maintenance";

        // BottomLayout.Children
        var _NetworkEntitiesTabs = new NetworkEntitiesTabs();
        _BottomLayout.Add(_NetworkEntitiesTabs);
        // The tabs take their items from Tabs and report index changes through the bound command.
        _NetworkEntitiesTabs.SetBinding(NetworkEntitiesTabs.ItemsSourceProperty, nameof(NetworkViewModel.Tabs));
        _NetworkEntitiesTabs.SetBinding(NetworkEntitiesTabs.TabViewSelectedIndexChangedCommandProperty, nameof(NetworkViewModel.TabViewSelectedIndexChangedCommand));
        // The selected item flows only from the view model to the control. The selected view index
        // is TwoWay, so a tab switch made in the control updates SelectedViewIndex.
        _NetworkEntitiesTabs.SetBinding(NetworkEntitiesTabs.SelectedItemProperty, nameof(NetworkViewModel.SelectedItemTab), BindingMode.OneWay);
        _NetworkEntitiesTabs.SetBinding(NetworkEntitiesTabs.SelectedViewIndexProperty, nameof(NetworkViewModel.SelectedViewIndex), BindingMode.TwoWay);

        // These assignments come after the tree is built, so the stored button and label are
        // already inside the title bar.
        NavButton = _NavButton;
        NavLabel = _NavLabel;

        // The root view is handed over last, once every child and binding is in place.
        MainContent = _MainContentView;

        #endregion
    }
}
