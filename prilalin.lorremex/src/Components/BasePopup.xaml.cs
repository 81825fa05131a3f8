/*
 * Hooks a pop-up's open and close into its view model. Opening awaits the view model's Opened. An
 * ordinary close awaits Closed and then the base close handling, while a tap outside asks the view
 * model to navigate back unless it reports busy. Both close paths detach the open handler.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace prilalin.lorremex.Components
{
  public partial class BasePopup : Popup
  {
    /// <summary>
    /// Base pop-up whose BindingContext must implement IPrilalinViewModel for tap-outside closes and
    /// derive from BasePopupViewModel for other closes, or the casts throw.
    /// </summary>
    public BasePopup()
    {
      InitializeComponent();
      // Detached again in OnClosed, so this handler does not outlive the pop-up.
      this.Opened += BasePopup_OnOpened;
    }

    protected override async Task OnClosed(object? result, bool wasDismissedByTappingOutsideOfPopup, CancellationToken token = default)
    {
      if (wasDismissedByTappingOutsideOfPopup)
      {
        var viewModel = (IPrilalinViewModel)BindingContext;
        if (!viewModel.IsBusy())
        {
          await viewModel.NavigateBack();
        }

        Opened -= this.BasePopup_OnOpened;
      }
      else
      {
        await ((BasePopupViewModel)BindingContext).Closed();
        Opened -= this.BasePopup_OnOpened;
        await base.OnClosed(result, wasDismissedByTappingOutsideOfPopup, token);
      }
    }

    private async void BasePopup_OnOpened(object sender, PopupOpenedEventArgs e)
    {
      await ((BasePopupViewModel)BindingContext).Opened();
    }
  }
}
