/*
 * Backs the Dashboard view with static accessors, grouped by binding path into a
 * DashboardViewModel: a getter, an optional setter and one or more source selectors. Each getter
 * walks its path from the view model, checks each link for null, and returns a tuple whose second
 * item is true only when every link was present. Otherwise it returns the tuple's default, so the
 * flag, not the value, tells a missing path from a real false, zero or null. Setters walk the same
 * path and write only when the whole chain exists, doing nothing otherwise. Source selectors
 * return the object at each step of a path, from the view model down to nested DTOs.
 */
using System;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Features.Wallbox.Details.ContentViews.DashboardInnerContentViews;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews;

public partial class Dashboard : ContentView
{
    /// <summary>
    /// Builds Dashboard.xaml; the bindings expect a DashboardViewModel as BindingContext.
    /// </summary>
    public Dashboard()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns (DashboardDisabled, true) when a view model is attached. A null source gives (false,
    /// false), so code that reads only the first item sees the dashboard as enabled, not as
    /// unknown.
    /// </summary>
    private static (bool, bool) GetDashboardDisabled(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.DashboardDisabled, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// The view model is the only object on the DashboardDisabled path, and there is no setter, so
    /// this path only flows from the view model to the view.
    /// </summary>
    private static object DashboardDisabledSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Returns the nested DeviceStateViewModel reference held by the dashboard. A null source gives
    /// (null, false), and a view model whose DeviceState is null gives (null, true).
    /// </summary>
    private static (DeviceStateViewModel, bool) GetDeviceState(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<DeviceStateViewModel, bool>(dashboardViewModel.DeviceState, true);
        }

        return default(ValueTuple<DeviceStateViewModel, bool>);
    }

    /// <summary>
    /// Replaces the dashboard's DeviceState with the given instance. With a null source the value
    /// is dropped without error, so a write made before a BindingContext is attached is lost.
    /// </summary>
    private static void SetDeviceState(DashboardViewModel source, DeviceStateViewModel value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.DeviceState = value;
        }
    }

    private static object DeviceStateSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// The firmware-update command is read-only here: there is no matching setter, so the view can
    /// read the command but cannot replace it.
    /// </summary>
    private static (IAsyncRelayCommand, bool) GetStartFirmwareUpdateCommand(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<IAsyncRelayCommand, bool>(dashboardViewModel.StartFirmwareUpdateCommand, true);
        }

        return default(ValueTuple<IAsyncRelayCommand, bool>);
    }

    private static object StartFirmwareUpdateCommandSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Walks two links, view model then BleConnectionInfoDto, keeping the intermediate in an
    /// untyped local so one null check covers both a missing view model and a missing DTO. Example:
    /// a view model with a null BleConnectionInfoDto gives (false, false), while a DTO whose
    /// IsConnecting is false gives (false, true).
    /// </summary>
    private static (bool, bool) GetBleIsConnecting(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var bleConnectionInfoDto = dashboardViewModel.BleConnectionInfoDto;
            obj = bleConnectionInfoDto;
        }

        if (obj != null)
        {
            // The cast only restores the static type of the DTO held in obj, which was assigned
            // solely from BleConnectionInfoDto.
            return new ValueTuple<bool, bool>(((BleConnectionInfoDto) obj).IsConnecting, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// Lists the first object on the two-step path; BleConnectionInfoSource supplies the second.
    /// </summary>
    private static object BleIsConnectingSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Unlike the getter, this reads BleConnectionInfoDto with no null check, so it needs a
    /// non-null view model. A null DTO is simply returned as null.
    /// </summary>
    private static object? BleConnectionInfoSource(DashboardViewModel viewModel)
    {
        return viewModel.BleConnectionInfoDto;
    }

    /// <summary>
    /// For a null source this returns default(Sockets) with false. The false flag is the only way
    /// to tell that case from a selection that equals the default value.
    /// </summary>
    private static (Sockets, bool) GetSocketSelected(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<Sockets, bool>(dashboardViewModel.SocketSelected, true);
        }

        return default(ValueTuple<Sockets, bool>);
    }

    /// <summary>
    /// Two-way path: the view writes the chosen socket back into the view model, and the write is
    /// skipped while no view model is attached.
    /// </summary>
    private static void SetSocketSelected(DashboardViewModel source, Sockets value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.SocketSelected = value;
        }
    }

    private static object SocketSelectedSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Hands out the nested ChargingButtonsViewModel held by the dashboard. A null source gives
    /// (null, false).
    /// </summary>
    private static (ChargingButtonsViewModel, bool) GetChargingButtonsViewModel(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<ChargingButtonsViewModel, bool>(dashboardViewModel.ChargingButtonsViewModel,
                true);
        }

        return default(ValueTuple<ChargingButtonsViewModel, bool>);
    }

    /// <summary>
    /// Lets a binding replace the dashboard's nested view model reference. The write is ignored
    /// when source is null.
    /// </summary>
    private static void SetChargingButtonsViewModel(DashboardViewModel source, ChargingButtonsViewModel chargingButtonsViewModel)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.ChargingButtonsViewModel = chargingButtonsViewModel;
        }
    }

    private static object ChargingButtonsViewModelSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Two-way flag. Reading it with no view model gives (false, false), not a tariff answer.
    /// </summary>
    private static (bool, bool) GetEcoModeIsSmartTariff(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.EcoModeIsSmartTariff, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// Writes the flag straight into the view model, with no further checks.
    /// </summary>
    private static void SetEcoModeIsSmartTariff(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.EcoModeIsSmartTariff = value;
        }
    }

    private static object EcoModeIsSmartTariffSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// A null source yields (null, false). A view model whose string is null yields (null, true),
    /// so text bindings must accept null even when the path resolved.
    /// </summary>
    private static (string, bool) GetPercentageButtonString(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<string, bool>(dashboardViewModel.PercentageButtonString, true);
        }

        return default(ValueTuple<string, bool>);
    }

    /// <summary>
    /// Stores whatever string the view supplies, null included, with no parsing or validation here.
    /// </summary>
    private static void SetPercentageButtonString(DashboardViewModel source, string value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.PercentageButtonString = value;
        }
    }

    private static object PercentageButtonStringSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Same pattern as the percentage button text: the string may be null even when the flag is
    /// true.
    /// </summary>
    private static (string, bool) GetChargeBatteryPercentageState(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<string, bool>(dashboardViewModel.ChargeBatteryPercentageState, true);
        }

        return default(ValueTuple<string, bool>);
    }

    /// <summary>
    /// Writes the view's string into ChargeBatteryPercentageState, but only while a view model is
    /// attached.
    /// </summary>
    private static void SetChargeBatteryPercentageState(DashboardViewModel source, string value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.ChargeBatteryPercentageState = value;
        }
    }

    private static object ChargeBatteryPercentageStateSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Read-only command path. With no view model the command comes back as (null, false).
    /// </summary>
    private static (IAsyncRelayCommand, bool) GetOpenBatteryPopupCommand(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<IAsyncRelayCommand, bool>(dashboardViewModel.OpenBatteryPopupCommand, true);
        }

        return default(ValueTuple<IAsyncRelayCommand, bool>);
    }

    private static object OpenBatteryPopupCommandSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Formatted power text is two-way. The getter returns the view model's string as it is, and
    /// performs no formatting itself.
    /// </summary>
    private static (string, bool) GetFormattedInstantChargePower(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<string, bool>(dashboardViewModel.FormattedInstantChargePower, true);
        }

        return default(ValueTuple<string, bool>);
    }

    /// <summary>
    /// Writes the given text straight into FormattedInstantChargePower. No number is parsed back
    /// out of it here.
    /// </summary>
    private static void SetFormattedInstantChargePower(DashboardViewModel source, string value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.FormattedInstantChargePower = value;
        }
    }

    private static object FormattedInstantChargePowerSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Same two-way text pattern as the instant power, applied to FormattedChargeEnergy.
    /// </summary>
    private static (string, bool) GetFormattedChargeEnergy(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<string, bool>(dashboardViewModel.FormattedChargeEnergy, true);
        }

        return default(ValueTuple<string, bool>);
    }

    /// <summary>
    /// Skipped when source is null. Otherwise the view's text replaces FormattedChargeEnergy
    /// unchanged.
    /// </summary>
    private static void SetFormattedChargeEnergy(DashboardViewModel source, string value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.FormattedChargeEnergy = value;
        }
    }

    private static object FormattedChargeEnergySource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Writable flag. With no view model a read reports (false, false), which means unknown rather
    /// than not an admin.
    /// </summary>
    private static (bool, bool) GetIsAdmin(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.IsAdmin, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// A write made with no view model attached is discarded, not kept until one arrives.
    /// </summary>
    private static void SetIsAdmin(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.IsAdmin = value;
        }
    }

    private static object IsAdminSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// The path uses the view model property ChargingModeSegmentedViewModel, whose type is
    /// ChargingModeSegmentedControlViewModel.
    /// </summary>
    private static (ChargingModeSegmentedControlViewModel, bool) GetChargingModeSegmentedViewModel(
        DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<ChargingModeSegmentedControlViewModel, bool>(
                dashboardViewModel.ChargingModeSegmentedViewModel, true);
        }

        return default(ValueTuple<ChargingModeSegmentedControlViewModel, bool>);
    }

    /// <summary>
    /// Replaces the nested segmented-control view model reference on the dashboard.
    /// </summary>
    private static void SetChargingModeSegmentedViewModel(DashboardViewModel source, ChargingModeSegmentedControlViewModel value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.ChargingModeSegmentedViewModel = value;
        }
    }

    private static object ChargingModeSegmentedViewModelSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Two-way flag. A null source gives (false, false).
    /// </summary>
    private static (bool, bool) GetIsMaxRechargePowerManaged(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.IsMaxRechargePowerManaged, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    private static void SetIsMaxRechargePowerManaged(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.IsMaxRechargePowerManaged = value;
        }
    }

    private static object IsMaxRechargePowerManagedSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Returns the nested MaxRechargePowerButtonViewModel reference. A null source gives (null,
    /// false).
    /// </summary>
    private static (MaxRechargePowerButtonViewModel, bool) GetMaxRechargePowerButtonViewModel(
        DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<MaxRechargePowerButtonViewModel, bool>(
                dashboardViewModel.MaxRechargePowerButtonViewModel, true);
        }

        return default(ValueTuple<MaxRechargePowerButtonViewModel, bool>);
    }

    /// <summary>
    /// Swaps the dashboard's nested button view model for the given one, or does nothing when
    /// source is null.
    /// </summary>
    private static void SetMaxRechargePowerButtonViewModel(DashboardViewModel source, MaxRechargePowerButtonViewModel value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.MaxRechargePowerButtonViewModel = value;
        }
    }

    private static object MaxRechargePowerButtonViewModelSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Read-only flag with no setter. An unattached view gives (false, false), distinct from
    /// "plugged in" (false, true).
    /// </summary>
    private static (bool, bool) GetDeviceIsUnplugged(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.DeviceIsUnplugged, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    private static object DeviceIsUnpluggedSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Two-link path through WallboxDto to its WallboxAttribute. Only the view model and WallboxDto
    /// are null-checked, so a null attribute is returned as (null, true).
    /// </summary>
    private static (IWallboxAttributeDto, bool) GetWallboxAttribute(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var wallboxDto = dashboardViewModel.WallboxDto;
            obj = wallboxDto;
        }

        if (obj != null)
        {
            // The cast to IWallboxDto gives access to WallboxAttribute on the DTO held in obj.
            return new ValueTuple<IWallboxAttributeDto, bool>(((IWallboxDto) obj).WallboxAttribute, true);
        }

        return default(ValueTuple<IWallboxAttributeDto, bool>);
    }

    /// <summary>
    /// Replaces the attribute object on the WallboxDto the view model holds right now. If the view
    /// model later points WallboxDto at another DTO, the new attribute stays with the old one.
    /// </summary>
    private static void SetWallboxAttribute(DashboardViewModel source, IWallboxAttributeDto value)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var wallboxDto = dashboardViewModel.WallboxDto;
            obj = wallboxDto;
        }

        if (obj != null)
        {
            ((IWallboxDto) obj).WallboxAttribute = value;
        }
    }

    private static object WallboxAttributeSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Reads WallboxDto with no null check, so it needs a non-null view model.
    /// </summary>
    private static object? WallboxDtoSource(DashboardViewModel viewModel)
    {
        return viewModel.WallboxDto;
    }

    /// <summary>
    /// Walks the same path and reads the same property as GetWallboxAttribute. Both accessor groups
    /// touch one WallboxAttribute, so a write through either is seen by the other.
    /// </summary>
    private static (IWallboxAttributeDto, bool) GetWallboxAttributeSecond(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var wallboxDto = dashboardViewModel.WallboxDto;
            obj = wallboxDto;
        }

        if (obj != null)
        {
            return new ValueTuple<IWallboxAttributeDto, bool>(((IWallboxDto) obj).WallboxAttribute, true);
        }

        return default(ValueTuple<IWallboxAttributeDto, bool>);
    }

    /// <summary>
    /// Writes onto the same WallboxAttribute property as SetWallboxAttribute, and is dropped under
    /// the same null conditions.
    /// </summary>
    private static void SetWallboxAttributeSecond(DashboardViewModel source, IWallboxAttributeDto value)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var wallboxDto = dashboardViewModel.WallboxDto;
            obj = wallboxDto;
        }

        if (obj != null)
        {
            ((IWallboxDto) obj).WallboxAttribute = value;
        }
    }

    private static object WallboxAttributeSecondSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Returns WallboxDto as it is, null included. Like WallboxDtoSource, it needs a non-null view
    /// model.
    /// </summary>
    private static object WallboxDtoSecondSource(DashboardViewModel viewModel)
    {
        return viewModel.WallboxDto;
    }

    /// <summary>
    /// Read-only flag with no setter, so the view cannot change self-consumption through this path.
    /// </summary>
    private static (bool, bool) GetIsSelfConsumptionEnabled(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.IsSelfConsumptionEnabled, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    private static object IsSelfConsumptionEnabledSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Two-way flag read straight from the view model.
    /// </summary>
    private static (bool, bool) GetIsEcoSupported(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.IsEcoSupported, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// The write lands on the view model's IsEcoSupported, the same property that
    /// IsEcoSupportedSecond reads and writes.
    /// </summary>
    private static void SetIsEcoSupported(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.IsEcoSupported = value;
        }
    }

    private static object IsEcoSupportedSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Walks three links (view model, WallboxDto, WallboxAttribute) and folds any null link into
    /// obj = null. Example: a WallboxDto with a null attribute gives (false, false), while an
    /// attribute whose Active is false gives (false, true).
    /// </summary>
    private static (bool, bool) GetWallboxActive(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var wallboxDto = dashboardViewModel.WallboxDto;
            if (wallboxDto == null)
            {
                obj = null;
            }
            else
            {
                var wallboxAttribute = wallboxDto.WallboxAttribute;
                obj = wallboxAttribute;
            }
        }

        if (obj != null)
        {
            return new ValueTuple<bool, bool>(((IWallboxAttributeDto) obj).Active, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// Sets Active on the attribute object reached through the current WallboxDto. If any of the
    /// three links is null, the write is dropped.
    /// </summary>
    private static void SetWallboxActive(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var wallboxDto = dashboardViewModel.WallboxDto;
            if (wallboxDto == null)
            {
                obj = null;
            }
            else
            {
                var wallboxAttribute = wallboxDto.WallboxAttribute;
                obj = wallboxAttribute;
            }
        }

        if (obj != null)
        {
            ((IWallboxAttributeDto) obj).Active = value;
        }
    }

    /// <summary>
    /// The view model is the first of the three objects on the Active path; the next two selectors
    /// supply the DTO and the attribute.
    /// </summary>
    private static object WallboxActiveSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    private static object? WallboxActiveWallboxDtoSource(DashboardViewModel viewModel)
    {
        return viewModel.WallboxDto;
    }

    /// <summary>
    /// Dereferences WallboxDto without a guard, so it needs both the view model and WallboxDto to
    /// be non-null. A null WallboxAttribute is returned as it is.
    /// </summary>
    private static object WallboxActiveAttributeSource(DashboardViewModel viewModel)
    {
        return viewModel.WallboxDto.WallboxAttribute;
    }

    /// <summary>
    /// The offline state comes from the view model's BaseVm, not from the dashboard itself. A
    /// missing BaseVm gives (false, false), which differs from online, (false, true).
    /// </summary>
    private static (bool, bool) GetIsOffline(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var baseVm = dashboardViewModel.BaseVm;
            obj = baseVm;
        }

        if (obj != null)
        {
            return new ValueTuple<bool, bool>(((BaseViewModel) obj).IsOffline, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// The write goes into the BaseViewModel reached through BaseVm, so the change lands on that
    /// object and not on DashboardViewModel.
    /// </summary>
    private static void SetIsOffline(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var baseVm = dashboardViewModel.BaseVm;
            obj = baseVm;
        }

        if (obj != null)
        {
            ((BaseViewModel) obj).IsOffline = value;
        }
    }

    private static object IsOfflineSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Reads BaseVm with no null check, so it needs a non-null view model. A null BaseVm is
    /// returned as null.
    /// </summary>
    private static object? BaseVmSource(DashboardViewModel viewModel)
    {
        return viewModel.BaseVm;
    }

    /// <summary>
    /// Reads the same IsEcoSupported property as GetIsEcoSupported, so both paths always report the
    /// same value for one view model.
    /// </summary>
    private static (bool, bool) GetIsEcoSupportedSecond(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<bool, bool>(dashboardViewModel.IsEcoSupported, true);
        }

        return default(ValueTuple<bool, bool>);
    }

    /// <summary>
    /// Writes to the same IsEcoSupported property as SetIsEcoSupported.
    /// </summary>
    private static void SetIsEcoSupportedSecond(DashboardViewModel source, bool value)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            dashboardViewModel.IsEcoSupported = value;
        }
    }

    private static object IsEcoSupportedSecondSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Walks three links through NetworkDto and NetworkAttributeDto. The value is unsigned, so a
    /// missing link gives (0, false) while a real supply limit of 0 gives (0, true).
    /// </summary>
    private static (uint, bool) GetSupplyMaxPower(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var networkDto = dashboardViewModel.NetworkDto;
            if (networkDto == null)
            {
                obj = null;
            }
            else
            {
                var networkAttributeDto = networkDto.NetworkAttributeDto;
                obj = networkAttributeDto;
            }
        }

        if (obj != null)
        {
            return new ValueTuple<uint, bool>(((NetworkAttributeDto) obj).SupplyMaxPower, true);
        }

        return default(ValueTuple<uint, bool>);
    }

    /// <summary>
    /// Writes SupplyMaxPower on the NetworkAttributeDto that the current NetworkDto holds, and only
    /// when all three links exist.
    /// </summary>
    private static void SetSupplyMaxPower(DashboardViewModel source, uint value)
    {
        DashboardViewModel dashboardViewModel = source;
        object? obj;
        if (dashboardViewModel == null)
        {
            obj = null;
        }
        else
        {
            var networkDto = dashboardViewModel.NetworkDto;
            if (networkDto == null)
            {
                obj = null;
            }
            else
            {
                var networkAttributeDto = networkDto.NetworkAttributeDto;
                obj = networkAttributeDto;
            }
        }

        if (obj != null)
        {
            ((NetworkAttributeDto) obj).SupplyMaxPower = value;
        }
    }

    private static object SupplyMaxPowerSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }

    /// <summary>
    /// Reads NetworkDto without a guard, so it needs a non-null view model.
    /// </summary>
    private static object? NetworkDtoSource(DashboardViewModel viewModel)
    {
        return viewModel.NetworkDto;
    }

    /// <summary>
    /// Dereferences NetworkDto unguarded, so it needs both the view model and NetworkDto to be
    /// non-null. A null NetworkAttributeDto is returned as it is.
    /// </summary>
    private static object NetworkAttributeSource(DashboardViewModel viewModel)
    {
        return viewModel.NetworkDto.NetworkAttributeDto;
    }

    /// <summary>
    /// Read-only command path. With no view model it gives (null, false), and there is no setter to
    /// replace the command.
    /// </summary>
    private static (IAsyncRelayCommand, bool) GetOpenSessionDetailsPageCommand(DashboardViewModel source)
    {
        DashboardViewModel dashboardViewModel = source;
        if (dashboardViewModel != null)
        {
            return new ValueTuple<IAsyncRelayCommand, bool>(dashboardViewModel.OpenSessionDetailsPageCommand,
                true);
        }

        return default(ValueTuple<IAsyncRelayCommand, bool>);
    }

    private static object OpenSessionDetailsPageCommandSource(DashboardViewModel viewModel)
    {
        return viewModel;
    }
}
