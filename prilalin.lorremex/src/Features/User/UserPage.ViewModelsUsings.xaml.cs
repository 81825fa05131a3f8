using prilalin.lorremex.Components;
using prilalin.lorremex.Features.User.ViewModels;
using Microsoft.Maui.Controls;

namespace prilalin.lorremex.Features.User;

public partial class UserPage : BasePage
{
}
