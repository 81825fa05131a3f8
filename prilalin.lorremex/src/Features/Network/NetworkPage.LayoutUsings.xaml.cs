using prilalin.lorremex;
using prilalin.lorremex.Components;
using prilalin.lorremex.Resources;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Colors = prilalin.lorremex.Common.Values.Colors;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
}
