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

    public WallboxPage()
    {
        // Bindings in the XAML compile against WallboxPageViewModel, so the BindingContext
        // assigned to this page must be that type.
        InitializeComponent();
    }
}
