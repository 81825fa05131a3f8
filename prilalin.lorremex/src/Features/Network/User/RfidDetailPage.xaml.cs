#pragma warning disable CS0108
using prilalin.lorremex.Components;
using Microsoft.Maui.Graphics;

#if IOS
using UIKit;
#endif

namespace prilalin.lorremex.Features.Network.User;

public partial class RfidDetailPage : BasePage
{
    public RfidDetailPage(RfidDetailViewModel vm)
    {
        BindingContext = vm;
        InitializeComponent();
    }
}

#pragma warning restore CS0108
