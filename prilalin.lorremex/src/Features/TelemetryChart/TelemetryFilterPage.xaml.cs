using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
#if ANDROID
using Microsoft.Maui.Handlers;
#endif

namespace prilalin.lorremex.Features.TelemetryChart;

public partial class TelemetryFilterPage : Components.BasePopup
	{
		public TelemetryFilterPage(TelemetryFilterViewModel vm)
		{
			vm.Popup = this;
			BindingContext = vm;
			InitializeComponent();

#if ANDROID

			((TelemetryFilterViewModel)BindingContext).OnOpenStartDate = () =>
			{
				(StartDatePicker.Handler as IDatePickerHandler)?.PlatformView.PerformClick(); // Open DatePicker
			};
			((TelemetryFilterViewModel)BindingContext).OnOpenEndDate = () =>
			{
				(EndDatePicker.Handler as IDatePickerHandler)?.PlatformView.PerformClick(); // Open DatePicker
			};
#endif


		}
	}
