using Microsoft.Maui.Controls.Shapes;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Components;
using prilalin.lorremex.Features.Network.Configurations.ChargingProgrammings;
using prilalin.lorremex.Features.Network.Configurations.WallBoxManages.WallboxDevicesLists;
using prilalin.lorremex.Components.Selectors;
using System.Text.Json;
using System.Security.Principal;
using prilalin.lorremex.Features.Shared.Selectors;

namespace prilalin.lorremex.Features.Network.Configurations;

public partial class ChargingProgrammingSchedulesPage : BasePage
{
   
}
