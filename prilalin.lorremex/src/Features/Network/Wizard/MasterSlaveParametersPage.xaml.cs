using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Wizard
{
    public partial class MasterSlaveParametersPage : BasePage
    {
        public MasterSlaveParametersPage(MasterSlaveParametersViewModel vm)
        {
            BindingContext = vm;

            InitializeComponent();

            ((MasterSlaveParametersViewModel)BindingContext).OnOpenPicker = () =>
            {
                // The Picker is hidden in XAML, so the tappable field opens the native dialog by
                // clicking its platform view; before the handler exists this does nothing.
#if ANDROID
                if (picker.Handler is Microsoft.Maui.Handlers.IPickerHandler pickerHandler)
                    pickerHandler.PlatformView.PerformClick();
#else
                picker.Focus();
#endif
            };
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = (IPrilalinViewModel)BindingContext;

            if (!vm.IsBusy())
                vm.NavigateBack();

            // Always true, so the system never pops the page itself, even while busy.
            return true;
        }
    }
}
