using CommunityToolkit.Maui.Views;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Network;
using prilalin.lorremex.Features.SystemInfo;
using prilalin.lorremex.Features.WireGuard;
using DevExpress.Maui.Charts;
using prilalin.lorremex.Components;
using prilalin.lorremex.Features.Screen;
using ZXing.Net.Maui;
using prilalin.lorremex.BLE;
using prilalin.lorremex.Features.QRScan;
using prilalin.lorremex.Helpers.PrilalinConfig;
using prilalin.lorremex.Features.Dazenet.Service;
using prilalin.lorremex.Features.Home;
using prilalin.lorremex.Features.HistoricalData;
using prilalin.lorremex.Features.Passwords;
using prilalin.lorremex.Features.QRScan;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Helpers.PrilalinConfig;
using prilalin.lorremex.Helpers.PrilalinHistoryFile;
using prilalin.lorremex.Network;
using prilalin.lorremex.RoutingTable;
using prilalin.lorremex.Features.Discovery;
using prilalin.lorremex.Features.ItemDetails;
using prilalin.lorremex.Utils;

namespace prilalin.lorremex.Features.Network;

public partial class NetworkPage : BasePage
{
}
