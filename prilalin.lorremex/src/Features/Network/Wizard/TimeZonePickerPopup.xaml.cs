/*
 * Popup that hands itself to its view model, then binds to that view model before loading its
 * XAML.
 */
using prilalin.lorremex.Components;
using CommunityToolkit.Maui.Core;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class TimeZonePickerPopup : BasePopup
{
	public TimeZonePickerPopup(TimeZonePickerViewModel vm)
	{
        vm.Popup = this;
        // The binding context is set before InitializeComponent, so the XAML bindings find the
        // view model as soon as they are created.
        BindingContext = vm;

        InitializeComponent();
    }
}
