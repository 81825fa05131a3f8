using prilalin.lorremex.Components;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Layouts;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common;
using CommunityToolkit.Mvvm.Input;

namespace prilalin.lorremex.Features.Wallbox.Details;

public partial class WallboxPage : BasePage
{
    private readonly ILogger<WallboxPage> _logger;

    /// <summary>
    /// The tab contents and the tab header of the XAML (x:Static): each read builds a new template
    /// with the Create*Template methods of the other pieces.
    /// </summary>
    public static DataTemplate DashboardTemplate => CreateDashboardTemplate();

    public static DataTemplate TelemetryTemplate => CreateRechargesTemplate();

    public static DataTemplate ConfigurationTemplate => CreateConfigurationTemplate();

    public static DataTemplate TabHeaderTemplate => new(LoadDataTemplate);
}
