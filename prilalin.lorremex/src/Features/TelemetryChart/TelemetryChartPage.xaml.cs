/*
 * Page bound to the view model passed into its constructor.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.TelemetryChart
{
    public partial class TelemetryChartPage : BasePage
    {
        public TelemetryChartPage(TelemetryChartViewModel vm)
        {
            // Set before InitializeComponent, so the XAML bindings already have the view model
            // when they load.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
