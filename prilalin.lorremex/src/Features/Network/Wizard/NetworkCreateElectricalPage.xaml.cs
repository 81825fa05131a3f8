/*
 * Page that receives its view model and sets it as binding context before loading the XAML layout.
 */
using prilalin.lorremex.Components;

namespace prilalin.lorremex.Features.Network.Wizard;

public partial class NetworkCreateElectricalPage : BasePage {

    public NetworkCreateElectricalPage(NetworkCreateElectricalViewModel vm){
        BindingContext = vm;
        
        InitializeComponent();

    }
}
