using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.BLE.Abstractions;
using prilalin.lorremex.Components;
using prilalin.lorremex.Services.BLE;
using prilalin.lorremex.Features.User.Models;
using ZXing.Net.Maui;

namespace prilalin.lorremex.Features.User;

public partial class UserPage : BasePage
{
}
