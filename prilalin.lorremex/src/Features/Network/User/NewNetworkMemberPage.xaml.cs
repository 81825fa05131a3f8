using prilalin.lorremex.Components;
using Microsoft.Maui.Handlers;
namespace prilalin.lorremex.Features.Network.User;

public partial class NewNetworkMemberPage : BasePage
{
    public NewNetworkMemberPage(NewNetworkMemberPageViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
        ((NewNetworkMemberPageViewModel)BindingContext).OnOpenTypePicker = () =>
        {
            // The picker is hidden, so tapping its native view opens it; without a handler,
            // nothing opens.
#if ANDROID
            if (typepicker.Handler is IPickerHandler handler)
            {
                ((Android.Views.View)handler.PlatformView).PerformClick();
            }
#else
            typepicker.Focus();
#endif
        };
    }
}
