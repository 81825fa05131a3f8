/*
 * MAUI content view whose contents come from its XAML markup.
 */
namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews {
    public partial class Recharges : global::Microsoft.Maui.Controls.ContentView {
        
        public Recharges() {
            // Loads the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
