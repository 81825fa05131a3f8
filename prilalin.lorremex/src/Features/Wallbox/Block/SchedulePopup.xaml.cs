/*
 * Binds a view model that holds a reference back to this popup.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Wallbox.Block;

public partial class SchedulePopup : BasePopup
{
    public SchedulePopup(SchedulePopupViewModel vm)
    {
        vm.Popup = this;
        BindingContext = vm;
        InitializeComponent();
    }

    private void RootBorder_SizeChanged(object? sender, EventArgs e)
    {
		// Keeps the popup sized to its root border after each resize.
		Size = new Size(RootBorder.Width, RootBorder.Height); 
    }
}
