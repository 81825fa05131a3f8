/*
 * Tracks a smart-tariff session's state and completion, its smart-tariff and standard costs, and
 * its saving percentage, with the last three nullable. The toolkit turns each field into a
 * property that raises change notifications, which is why the class must stay partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Interfaces.Models;

namespace prilalin.lorremex.common.Dtos
{
    /// <inheritdoc/>
    public partial class SmartTariffSessionDto : ObservableObject
    {
        #region properties

        [ObservableProperty]
        private SmartTariffSessionState _state;
        [ObservableProperty]
        private bool _sessionCompleted;
        [ObservableProperty]
        private decimal? _smartTariffEurCost;
        [ObservableProperty]
        private decimal? _possibleStandardEurCost;
        [ObservableProperty]
        private decimal? _savingPercentage;

        #endregion
    }
}
