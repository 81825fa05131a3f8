namespace prilalin.lorremex.Features.User;

using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Components;
using prilalin.lorremex.Models;

public partial class UserPage : BasePage
{

}
