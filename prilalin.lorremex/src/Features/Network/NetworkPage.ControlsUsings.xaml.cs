using prilalin.lorremex.Components;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
}
