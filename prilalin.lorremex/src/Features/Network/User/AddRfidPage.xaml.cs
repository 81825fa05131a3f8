using prilalin.lorremex.Components;
using Microsoft.Maui.Handlers;

namespace prilalin.lorremex.Features.Network.User;

public partial class AddRfidPage : BasePage
{
    public AddRfidPage(AddRfidViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();

        ((AddRfidViewModel)BindingContext).OnOpenUserRfidPicker = () =>
        {
#if ANDROID
            if (pickerUser.Handler is IPickerHandler handler)
            {
                handler.PlatformView.PerformClick();
            }
#else
            pickerUser.Focus();
#endif
        };
    }
}
