/*
 * A wizard step that edits a network's electrical settings: supply maximum power in kW, the Arera
 * flag and whether the grid is three-phase. OnNavigatedTo reads the step parameters and enters
 * edit mode when an update DTO is passed. In edit mode it loads the values from the network and
 * snapshots them as Old* values, so that changes can be detected later; otherwise it resets them
 * to defaults. Next writes the values back into NetworkDto and validates them through the
 * configuration service. On failure it shows a localized error; on success it marks the changed
 * fields on the update DTO and pushes the photovoltaic step.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Network.Wizard
{
    public partial class NetworkCreateElectricalViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by ArePowersValid to check NetworkDto together with Wallboxes.
        /// </summary>
        private readonly INetworkConfigurationService _networkConfigurationService;

        /// <summary>
        /// SetNetworkParameters and SetDefaultValues change this object in place; replacing it
        /// refreshes the dependent computed properties.
        /// </summary>
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(GridPhaseDisabledText),
            nameof(CanUpdateGridPhase), nameof(CanEditArera), nameof(IsNightBoostVisible))]
        private common.Dtos.NetworkDto _networkDto;
        /// <summary>
        /// Null when creating a network; a non-null value switches the page into edit mode in
        /// OnNavigatedTo.
        /// </summary>
        [ObservableProperty] private NetworkUpdateDto _networkUpdateDto;
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanUpdateGridPhase), nameof(CanEditArera))] private bool _isEditMode;
        [ObservableProperty] private IList<IWallboxDto> _wallboxes;
        /// <summary>
        /// Entered in kW; converted to whole watts only when Next runs.
        /// </summary>
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(SupplyMaxPowerUpdated))] private double _supplyMaxPowerKw;
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(SupplyMaxPowerUpdated))] private double _oldSupplyMaxPowerKw;
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(AreraUpdated))] private bool _arera;
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(AreraUpdated))] private bool _oldArera;
        /// <summary>
        /// Changing this also refreshes IsNightBoolEnabled, and OnGridIsThreePhaseChanged clears
        /// Arera when the value becomes true.
        /// </summary>
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(GridIsThreePhaseUpdated), nameof(IsNightBoolEnabled))] private bool _gridIsThreePhase;
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(GridIsThreePhaseUpdated))] private bool _oldGridIsThreePhase;

        /// <summary>
        /// Exact double comparison; both values come from the same rounding in
        /// SetPreconfiguredValues, so an untouched field compares equal.
        /// </summary>
        public bool SupplyMaxPowerUpdated => SupplyMaxPowerKw != OldSupplyMaxPowerKw;
        public bool AreraUpdated => Arera != OldArera;
        public bool GridIsThreePhaseUpdated => GridIsThreePhase != OldGridIsThreePhase;
        /// <summary>
        /// True only when a network is set and CountriesService reports its country as Italy.
        /// </summary>
        public bool IsNightBoostVisible => NetworkDto != null && CountriesService.IsCountryItaly(NetworkDto.NetworkAttributeDto.Country);
        public bool IsNightBoolEnabled => !GridIsThreePhase;
        public string GridPhaseDisabledText
        {
            get
            {
               // When NetworkDto is null, the ?. yields null, which differs from Type1, so the
               // "network not empty" text is chosen.
               return NetworkDto?.NetworkAttributeDto.NetworkType != NetworkType.Type1 ?
                    Localizator.Instance["CannotUpdateGridPhaseNetworkNotEmpty"] :
                    Localizator.Instance["CannotUpdateGridPhase"];
            }
        }

        /// <summary>
        /// In create mode this is always true. In edit mode it requires a non-Type1 network and no
        /// wallboxes according to SafeAny, and it dereferences NetworkDto.
        /// </summary>
        public bool CanUpdateGridPhase => !IsEditMode ||
                                          (NetworkDto.NetworkAttributeDto.NetworkType != NetworkType.Type1 &&
                                           !Wallboxes.SafeAny());

        /// <summary>
        /// Same edit-mode type test as CanUpdateGridPhase, without the wallbox condition.
        /// </summary>
        public bool CanEditArera => !IsEditMode || NetworkDto.NetworkAttributeDto.NetworkType != NetworkType.Type1;

        public NetworkCreateElectricalViewModel(INetworkConfigurationService networkConfigurationService,
            ISendMessages sender, IConnectionService connectionService) : base(sender, connectionService)
        {
            _networkConfigurationService = networkConfigurationService;
        }

        public override async Task OnNavigatedTo(object parameters)
        {
            // A direct cast, so passing any other parameter type throws InvalidCastException.
            var parsedParameters = (NetworkCreateElectricalDto)parameters;

            NetworkDto = parsedParameters.Network;
            NetworkUpdateDto = parsedParameters.NetworkUpdate;
            Wallboxes = parsedParameters.Wallboxes;
            // NetworkDto and Wallboxes are assigned first, so the computed properties refreshed by
            // IsEditMode can read them.
            IsEditMode = NetworkUpdateDto != null;
            if (IsEditMode)
            {
                SetPreconfiguredValues();
                return;
            }

            SetDefaultValues();
        }

        /// <summary>
        /// Only turning three-phase on clears Arera; turning it off does not restore the previous
        /// value.
        /// </summary>
        partial void OnGridIsThreePhaseChanged(bool value)
        {
            if (value)
            {
                Arera = false;
            }
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task BackAsync()
        {
            await NavigateBack();
        }

        /// <summary>
        /// Edit mode pops with true and create mode pops with null, so the page below can tell the
        /// two cases apart.
        /// </summary>
        public override async Task NavigateBack()
        {
            if (IsEditMode)
            {
                //just pop page, no other actions required
                await Pop(true);
                return;
            }

            await Pop(null);
        }

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task NextAsync()
        {
            await InnerNext();
        }

        private async Task InnerNext()
        {
            try
            {
                // The network must be updated before validation, because the service validates
                // NetworkDto and not the page fields.
                SetNetworkParameters();

                if (!await ArePowersValid())
                {
                    return;
                }

                var networkUpdateDto = SetNetworkUpdateParameters();

                // Passes the result of CreateDeepCopy rather than the instance this page keeps
                // editing.
                await PushHelper.PushNetworkCreatePhotovoltaic(this, NetworkCreatePhotovoltaicDto.Create(
                    NetworkDto.CreateDeepCopy(), Wallboxes, networkUpdateDto));
            }
            catch (ConnectivityException e)
            {
                await ManageExceptionAsync(e);
            }
        }

        private async Task<bool> ArePowersValid()
        {
            var res = await _networkConfigurationService.IsConfigurationValid(NetworkDto, Wallboxes);
            // Every result other than Ok counts as invalid, even one that DisplayValidationError
            // has no message for.
            if (res == ConfigurationTreeValidationResult.Ok)
            {
                return true;
            }

            await DisplayValidationError(res);
            return false;
        }

        private void SetNetworkParameters()
        {
            if (GridIsThreePhase)
            {
                NetworkDto.NetworkAttributeDto.Arera = false;
                Arera = false;
            }

            // Converts kW to watts with truncation, for example 6.5 kW becomes 6500 W.
            NetworkDto.NetworkAttributeDto.SupplyMaxPower = (uint)(SupplyMaxPowerKw * 1000);
            NetworkDto.NetworkAttributeDto.Arera = Arera;
            NetworkDto.NetworkAttributeDto.GridIsThreePhase = GridIsThreePhase;
        }

        /// <summary>
        /// In create mode this returns the unchanged NetworkUpdateDto, which is null there. In edit
        /// mode each Update* call is applied only for a field that differs from its snapshot, and
        /// the result of each call is chained into the next.
        /// </summary>
        private NetworkUpdateDto SetNetworkUpdateParameters()
        {
            if (!IsEditMode)
            {
                return NetworkUpdateDto;
            }

            var ret = NetworkUpdateDto;
            if (AreraUpdated)
            {
                ret = ret.UpdateArera();
            }

            if (SupplyMaxPowerUpdated)
            {
                ret = ret.UpdateSupplyMaxPower();
            }

            if (GridIsThreePhaseUpdated)
            {
                ret = ret.UpdateGridPhase();
            }

            return ret;
        }

        private void SetPreconfiguredValues()
        {
            // Converts watts to kW rounded to one decimal, for example 6480 W becomes 6.5 kW. Each
            // Old* copy makes its *Updated flag start out false.
            SupplyMaxPowerKw = System.Math.Round(NetworkDto.NetworkAttributeDto.SupplyMaxPower / 1000.0, 1);
            OldSupplyMaxPowerKw = SupplyMaxPowerKw;
            Arera = NetworkDto.NetworkAttributeDto.Arera;
            OldArera = Arera;
            GridIsThreePhase = NetworkDto.NetworkAttributeDto.GridIsThreePhase;
            OldGridIsThreePhase = GridIsThreePhase;
        }

        /// <summary>
        /// Resets both the DTO and the page fields, so the UI and the network agree before any
        /// input.
        /// </summary>
        private void SetDefaultValues()
        {
            NetworkDto.NetworkAttributeDto.Arera = false;
            NetworkDto.NetworkAttributeDto.GridIsThreePhase = false;
            NetworkDto.NetworkAttributeDto.SupplyMaxPower = 0;

            GridIsThreePhase = false;
            SupplyMaxPowerKw = 0;
            Arera = false;
        }

        /// <summary>
        /// Maps a validation result to a localized alert; results not matched below show no alert.
        /// </summary>
        private async Task DisplayValidationError(ConfigurationTreeValidationResult res)
        {
            if (res == ConfigurationTreeValidationResult.MaxPowerTooLow)
            {
                // The result has two names, so ToString could give the other one; the key is named.
                var localizedKey = nameof(ConfigurationTreeValidationResult.MaxPowerTooLow);
                await BaseViewModel.DisplayAlert(Localizator.Instance["Error"],
                    string.Format(Localizator.Instance[localizedKey],
                        System.Math.Round(2d, 1), System.Math.Round(15d), 1), Localizator.Instance["Ok"]);
                return;
            }

            if (res == ConfigurationTreeValidationResult.AreraTooLow)
            {
                var localizedKey = nameof(ConfigurationTreeValidationResult.AreraTooLow);
                await BaseViewModel.DisplayAlert(Localizator.Instance["Error"],
                    string.Format(Localizator.Instance[localizedKey],
                        System.Math.Round(4.5, 1)), Localizator.Instance["Ok"]);
                return;
            }

            // Two different results share one message key and the same format arguments.
            if (res is ConfigurationTreeValidationResult.ThreephaseGridMaxPowerOutOfRange_1 or ConfigurationTreeValidationResult.SupplyThreephaseGridMinPowerOutOfRange)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Error"],
                    string.Format(Localizator.Instance["SupplyThreephaseGridMaxPowerOutOfRange"],
                        System.Math.Round(4.5, 1),
                        System.Math.Round(150d),
                        1), Localizator.Instance["Ok"]);
                return;
            }

            // Uses the same key as the previous branch, but with a different second format
            // argument.
            if (res == ConfigurationTreeValidationResult.ThreephaseGridMaxPowerOutOfRange_max)
            {
                await BaseViewModel.DisplayAlert(Localizator.Instance["Error"],
                    string.Format(Localizator.Instance["SupplyThreephaseGridMaxPowerOutOfRange"],
                        System.Math.Round(4.5, 1),
                        System.Math.Round(30d),
                        1),
                    Localizator.Instance["Ok"]);
            }
        }
    }
}
