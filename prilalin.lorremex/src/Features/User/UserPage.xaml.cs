using System.Collections.Generic;
using CommunityToolkit.Maui.Converters;
using prilalin.lorremex.Components;
using prilalin.lorremex.Components.Content;
using prilalin.lorremex.DataTemplateSelectors;
using prilalin.lorremex.Localizations;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using ElementNameScope = Microsoft.Maui.Controls.Internals.NameScope;

namespace prilalin.lorremex.Features.User;

public partial class UserPage : BasePage
{
    private UserPage User;
    private CustomTabView SessionsTabView;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(User))]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(SessionsTabView))]
    private void InitializeComponent()
    {
        var resources = new ResourceDictionary();
        var sessionsTabView = new CustomTabView();

        var nameScope = ElementNameScope.GetNameScope(this) ?? new ElementNameScope();
        ElementNameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("User", this);
        if (this.StyleId is null)
        {
            this.StyleId = "User";
        }
        nameScope.RegisterName("SessionsTabView", sessionsTabView);
        if (sessionsTabView.StyleId is null)
        {
            sessionsTabView.StyleId = "SessionsTabView";
        }
        this.User = this;
        this.SessionsTabView = sessionsTabView;
        this.Resources = resources;

        resources.Add("AllTrueConverter", new VariableMultiValueConverter
        {
            ConditionType = MultiBindingCondition.All,
        });

        var telemetryTemplate = new DataTemplate(LoadTelemetryTemplate);
        resources.Add("telemetryTemplate", telemetryTemplate);
        var userTemplate = new DataTemplate(LoadUserTemplate);
        resources.Add("userTemplate", userTemplate);
        var vehicleTemplate = new DataTemplate(LoadVehicleTemplate);
        resources.Add("vehicleTemplate", vehicleTemplate);

        var userItemTemplateSelector = new UserItemTemplateSelector
        {
            TelemetryTemplate = telemetryTemplate,
            UserTemplate = userTemplate,
            VehicleTemplate = vehicleTemplate,
        };
        resources.Add("userItemTemplateSelector", userItemTemplateSelector);

        this.SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

        var titleViewLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Orientation = StackOrientation.Horizontal,
            Spacing = 10,
        };

        var exportButton = new Button();
        exportButton.SetBinding(Button.CommandProperty, new Binding("StartSelectionCommand"));
        exportButton.ImageSource = ImageSource.FromFile("ico_next.png");
        exportButton.Style = (Style)GetPageStaticResource("smallTitleViewButton");
        exportButton.SetBinding(Button.TextProperty, new Binding("[Export]", source: Localizator.Instance));
        exportButton.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)GetPageStaticResource("AllTrueConverter"),
            Bindings =
            {
                new Binding("IsExportVisible"),
                new Binding("IsOffline", converter: (IValueConverter)GetPageStaticResource("InverseBooleanConverter")),
            },
        });
        titleViewLayout.Children.Add(exportButton);

        var downloadButton = new Button();
        downloadButton.SetBinding(Button.CommandProperty, new Binding("ShareTransactionsCommand"));
        downloadButton.Style = (Style)GetPageStaticResource("smallButton");
        downloadButton.SetBinding(Button.TextProperty, new Binding("[DownloadBtn]", source: Localizator.Instance));
        downloadButton.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)GetPageStaticResource("AllTrueConverter"),
            Bindings =
            {
                new Binding("IsDownloadVisible"),
                new Binding("IsOffline", converter: (IValueConverter)GetPageStaticResource("InverseBooleanConverter")),
            },
        });
        titleViewLayout.Children.Add(downloadButton);

        var logOutButton = new ImageButton();
        logOutButton.SetBinding(ImageButton.CommandProperty, new Binding("LogOutCommand"));
        logOutButton.Source = ImageSource.FromFile("ico_logout.png");
        titleViewLayout.Children.Add(logOutButton);

        this.SetValue(BasePage.ExtendedTitleViewProperty, titleViewLayout);

        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            RowSpacing = 10,
        };

        var userNameLabel = new Label
        {
            Margin = new Thickness(20d, 0d),
        };
        Grid.SetRow(userNameLabel, 0);
        userNameLabel.Style = (Style)GetPageStaticResource("labelTitleStyle");
        userNameLabel.SetBinding(Label.TextProperty, new Binding("UserName"));
        userNameLabel.TextColor = (Color)GetPageStaticResource("PrilalinBlack");
        rootGrid.Children.Add(userNameLabel);

        Grid.SetRow(sessionsTabView, 1);
        sessionsTabView.HeaderPanelBackgroundColor = (Color)GetPageStaticResource("PrilalinWhite");
        sessionsTabView.SetValue(global::DevExpress.Maui.Controls.TabView.IsSelectedItemIndicatorVisibleProperty, true);
        sessionsTabView.ItemHeaderTextColor = (Color)GetPageStaticResource("PrilalinGray");
        sessionsTabView.SetValue(global::DevExpress.Maui.Controls.TabView.ItemHeaderWidthProperty,
            new global::DevExpress.Maui.Controls.Internal.TabItemLengthConverter().ConvertFromInvariantString("*"));
        sessionsTabView.ItemTemplate = (DataTemplate)GetPageStaticResource("userItemTemplateSelector");
        sessionsTabView.SetBinding(global::DevExpress.Maui.Controls.TabView.ItemsSourceProperty, new Binding("Tabs"));
        sessionsTabView.SetBinding(CustomTabView.SelectedIndexChangedProperty, new Binding("TabView_SelectedIndexChangedCommand"));
        sessionsTabView.SetBinding(global::DevExpress.Maui.Controls.TabView.SelectedItemIndexProperty, new Binding("SelectedViewIndex"));
        sessionsTabView.SelectedItemIndicatorColor = (Color)GetPageStaticResource("PrilalinBlue");
        sessionsTabView.SetValue(global::DevExpress.Maui.Controls.TabView.ItemHeaderTemplateProperty, new DataTemplate(LoadTabHeaderTemplate));
        rootGrid.Children.Add(sessionsTabView);

        this.SetValue(ContentPage.ContentProperty, rootGrid);
    }

    // The tab contents and the tab header, built by the Create*Template methods of the pieces.
    private object LoadTelemetryTemplate() => CreateRechargesTemplate().CreateContent();

    private object LoadUserTemplate() => CreateUserDetailTemplate().CreateContent();

    private object LoadVehicleTemplate() => CreateVehicleTemplate().CreateContent();

    private object LoadTabHeaderTemplate() => CreateTabItemTemplate().CreateContent();

    private object GetPageStaticResource(string key)
    {
        if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
