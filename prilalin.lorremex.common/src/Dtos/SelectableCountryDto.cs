/*
 * Pairs a CountryDto with a selection flag, both exposed as change-notifying generated properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos
{
    public partial class SelectableCountryDto: ObservableObject
    {
        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private CountryDto _countryDto;
    }
}
