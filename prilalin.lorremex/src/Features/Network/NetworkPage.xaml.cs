/*
 * Builds the network page in code once the view model is set as binding context. Page resources
 * come first: four tab templates joined by a selector, and an all-true converter that lets the
 * export and download buttons show only when their flag is set and the page is not offline. A
 * header and tab view follow, wrapped in a disable template.
 */
using CommunityToolkit.Maui.Converters;
using DevExpress.Maui.Controls;
using DevExpress.Maui.Controls.Internal;
using prilalin.lorremex.Components;
using prilalin.lorremex.Components.Content;
using prilalin.lorremex.DataTemplateSelectors;
using prilalin.lorremex.Localizations;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
    /// <summary>
    /// Points to the page itself and is set first in InitializeComponent.
    /// </summary>
    private NetworkPage Network;
    /// <summary>
    /// Keeps the tab view built in InitializeComponent.
    /// </summary>
    private CustomTabView SessionsTabView;

    public NetworkPage(NetworkViewModel viewModel)
    {
        // Set before the tree is built, so its bindings resolve against the network view model
        // and not against the BaseViewModel that BasePage.xaml sets by default.
        BindingContext = viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// Builds the page in code: resources first, since templates and converter are reused by
    /// buttons and tab view; Network is assigned before templates capture root.
    /// </summary>
    private void InitializeComponent()
    {
        Network = this;

        var allTrueConverter = new VariableMultiValueConverter
        {
            ConditionType = MultiBindingCondition.All,
        };
        var wallboxesTemplate = new DataTemplate(new WallboxesTemplateContent { root = this }.LoadDataTemplate);
        var telemetryTemplate = new DataTemplate(new TelemetryTemplateContent { root = this }.LoadDataTemplate);
        var settingsTemplate = new DataTemplate(new SettingsTemplateContent { root = this }.LoadDataTemplate);
        var energyTemplate = new DataTemplate(new EnergyTemplateContent { root = this }.LoadDataTemplate);
        var networkItemTemplateSelector = new NetworkItemTemplateSelector()
        {
            EnergyTemplate = energyTemplate,
            SettingsTemplate = settingsTemplate,
            TelemetryTemplate = telemetryTemplate,
            WallboxesTemplate = wallboxesTemplate,
        };

        Resources = new ResourceDictionary
        {
            { "AllTrueConverter", allTrueConverter },
            { "wallboxesTemplate", wallboxesTemplate },
            { "telemetryTemplate", telemetryTemplate },
            { "settingsTemplate", settingsTemplate },
            { "energyTemplate", energyTemplate },
            { "networkItemTemplateSelector", networkItemTemplateSelector },
        };

        SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

        var appResources = Application.Current.Resources;

        var addWallboxButton = new Button
        {
            Style = (Style)appResources["smallTitleViewButton"],
            TextColor = (Color)appResources["PrilalinBlue"],
        };
        addWallboxButton.SetBinding(Button.CommandProperty, nameof(NetworkViewModel.OpenCreateNewWallboxPageCommand));
        addWallboxButton.SetBinding(VisualElement.IsVisibleProperty, nameof(NetworkViewModel.CanAddWallbox));
        addWallboxButton.SetBinding(Button.TextProperty, new Binding("[AddWallbox]", source: Localizator.Instance));

        var filterButton = new Button
        {
            Style = (Style)appResources["smallTitleViewButton"],
            ImageSource = ImageSource.FromFile("ico_next.png"),
        };
        filterButton.SetBinding(Button.CommandProperty, nameof(NetworkViewModel.StartSelectionCommand));
        filterButton.SetBinding(Button.TextProperty, new Binding("[Export]", source: Localizator.Instance));
        {
            var isEnabledMultiBinding = new MultiBinding
            {
                Converter = allTrueConverter,
            };
            isEnabledMultiBinding.Bindings.Add(new Binding(nameof(NetworkViewModel.IsExportVisible)));
            {
                var isEnabledBinding = new Binding(nameof(NetworkViewModel.IsOffline));
                isEnabledBinding.Converter = (IValueConverter)appResources["InverseBooleanConverter"];
                isEnabledMultiBinding.Bindings.Add(isEnabledBinding);
            }
            filterButton.SetBinding(Button.IsVisibleProperty, isEnabledMultiBinding);
        }

        var shareTransactionButton = new Button
        {
            Style = (Style)appResources["smallButton"],
        };
        shareTransactionButton.SetBinding(Button.CommandProperty, nameof(NetworkViewModel.ShareTransactionsCommand));
        shareTransactionButton.SetBinding(Button.TextProperty, new Binding("[DownloadBtn]", source: Localizator.Instance));
        {
            var isEnabledMultiBinding = new MultiBinding
            {
                Converter = allTrueConverter,
            };
            isEnabledMultiBinding.Bindings.Add(new Binding(nameof(NetworkViewModel.IsDownloadVisible)));
            {
                var isEnabledBinding = new Binding(nameof(NetworkViewModel.IsOffline));
                isEnabledBinding.Converter = (IValueConverter)appResources["InverseBooleanConverter"];
                isEnabledMultiBinding.Bindings.Add(isEnabledBinding);
            }
            shareTransactionButton.SetBinding(Button.IsVisibleProperty, isEnabledMultiBinding);
        }

        this.ExtendedTitleView = new StackLayout
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Orientation = StackOrientation.Horizontal,
            Spacing = 10,
            Children =
            {
                addWallboxButton,
                filterButton,
                shareTransactionButton,
            }
        };

        var networkNameLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 22,
            HorizontalOptions = LayoutOptions.Start,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center,
        };
        networkNameLabel.SetBinding(Label.TextProperty, "NetworkDto.NetworkAttributeDto.DisplayName");

        var maintenanceSpan = new Span();
        maintenanceSpan.SetBinding(Span.TextProperty, new Binding("[PendingMaintenanceNetwork]", source: Localizator.Instance));

        var maintenanceLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            HorizontalOptions = LayoutOptions.Start,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = (Color)appResources["PrilalinYellow"],
            FormattedText = new FormattedString
            {
                Spans =
                {
                    maintenanceSpan
                }
            }
        };
        maintenanceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(NetworkViewModel.IsJunkMaintenance));

        var headerLayout = new VerticalStackLayout
        {
            Children =
            {
                networkNameLabel,
                maintenanceLabel,
            }
        };
        Grid.SetRow(headerLayout, 0);

        var tabView = new CustomTabView
        {
            Margin = new Thickness(-20, 0),
            HeaderPanelBackgroundColor = (Color)appResources["PrilalinWhite"],
            IsSelectedItemIndicatorVisible = true,
            ItemHeaderTextColor = (Color)appResources["PrilalinGray"],
            ItemTemplate = networkItemTemplateSelector,
            SelectedItemIndicatorColor = (Color)appResources["PrilalinBlue"],
            ItemHeaderTemplate = new DataTemplate(new TabHeaderTemplateContent { root = this }.LoadDataTemplate),
        };
        Grid.SetRow(tabView, 1);
        tabView.SetValue(TabView.ItemHeaderWidthProperty, new TabItemLengthConverter().ConvertFromInvariantString("*"));
        tabView.SetBinding(TabView.ItemsSourceProperty, nameof(NetworkViewModel.Tabs));
        tabView.SetBinding(CustomTabView.SelectedIndexChangedProperty, nameof(NetworkViewModel.TabViewSelectedIndexChangedCommand));
        tabView.SetBinding(TabView.SelectedItemProperty, nameof(NetworkViewModel.SelectedItemTab));
        tabView.SetBinding(TabView.SelectedItemIndexProperty, nameof(NetworkViewModel.SelectedViewIndex));
        SessionsTabView = tabView;

        var disableControlTemplate = new DisableControlTemplate
        {
            Padding = new Thickness(20, 0),
            Content = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                },
                RowSpacing = 10,
                Children =
                {
                    headerLayout,
                    tabView,
                }
            }
        };
        disableControlTemplate.SetBinding(DisableControlTemplate.IsDisabledProperty, nameof(NetworkViewModel.DisableContent));

        this.Content = disableControlTemplate;
    }
}
