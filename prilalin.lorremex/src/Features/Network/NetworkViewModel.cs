/*
 * Drives a network settings page by reading Wi-Fi, mobile, LAN, status, wallbox and network-mode
 * data from a device through the inherited bleCommunication object, and writing edited values
 * back. LoadDataFromRemote clears the cached message objects and then fetches each kind in its own
 * try block, so a failing read does not stop the others. The load*Data methods record which frame
 * is visible and copy a cached message into the form, guarded by Is*Set flags so this happens only
 * once. The Save*Edit methods build messages from form state through UiMapper and send them; the
 * Wi-Fi, status and mobile saves reload from the device when the write returns true. The accordion
 * state is held in two integers, where 0 means collapsed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Common.Values;
using prilalin.lorremex.DataModels.Network;
using prilalin.lorremex.DataModels.Router;
using prilalin.lorremex.database;
using prilalin.lorremex.DataModels.services;
using System;
using prilalin.lorremex.DataModels.BLE;
using System.Linq;


namespace prilalin.lorremex.Features.Network;

public partial class NetworkViewModel(
    DatabaseService databaseService,
    NetworkService networkService,
    CommonFunctions commonFunctions,
    ILoggingService logger,
    AppState appState) : BaseViewModel(databaseService, networkService, commonFunctions, logger, appState)
{
    #region Observable Properties

    [ObservableProperty]
    private NetworkState? _networkStateValue;
    [ObservableProperty]
    double _navigationProgress;
    [ObservableProperty]
    bool _isNewConfig;

    #endregion


     /// <summary>
     /// Starts as true. Only a change to true refills the form through SetForm; a change to false
     /// does nothing.
     /// </summary>
     [ObservableProperty] private bool _isWallboxesSelected = true;

    partial void OnIsWallboxesSelectedChanged(bool value)
    {
        if (value)
        {
            SetForm();
        }
    }
    /// <summary>
    /// Holds 0 when no first-level item is open, otherwise the number of the open item;
    /// ExpandAccordionItem2 does the same for the nested level.
    /// </summary>
    [ObservableProperty]
    private int _expandAccordionItem = 0;
    [ObservableProperty]
    private int _expandAccordionItem2 = 0;

    /// <summary>
    /// Works as a toggle: with item 2 open, ExpandItem(2) sets 0 and ExpandItem(3) sets 3. Every
    /// call also collapses the nested level, so a sub-item does not stay open under a different
    /// parent.
    /// </summary>
    public void ExpandItem(int item)
    {
        ExpandAccordionItem = ExpandAccordionItem == item ? 0 : item;
        ExpandAccordionItem2 = 0;
    }
    public void ExpandItem2(int item)
    {
        // Uses the same toggle for the nested level and leaves the first level unchanged.
        ExpandAccordionItem2 = ExpandAccordionItem2 == item ? 0 : item;
    }

    #region Protected & Public Methods

    protected override void DisposeData()
    {
    }

    public async Task LoadDataFromRemote()
    {
        // The caches are cleared first, so a failed read leaves null rather than the previous
        // device values, and bindings see null until each read finishes.
        WifiValues = null;
        StatusValues = null;
        LanValues = null;
        MobileValues = null;

        try
        {
            var wifi = await bleCommunication.GetWifiValues();
            // The assignment runs on the main thread because the property change drives UI
            // bindings.
            await InvokeOnMainThreadAsync(() =>
            {                
                WifiValues = wifi;
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error ReadWifiValues: " + ex);
        }

        try
        {
            var mibile = await bleCommunication.ReadMobileValues();
            await InvokeOnMainThreadAsync(() =>
            {
                MobileValues = mibile;
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error ReadMobileValues: " + ex);
        }

        try
        {
            var lan = await bleCommunication.GetLanValues();
            await InvokeOnMainThreadAsync(() =>
            {
                LanValues = lan;
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error ReadLanValues: " + ex);
        }

        try
        {
            var status = await bleCommunication.GetStatusValues();
            await InvokeOnMainThreadAsync(() =>
            {
                StatusValues = status;
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error ReadStatusValues: " + ex);
        }
        try
        {
            var wallbox = await bleCommunication.GetWallBoxes();
            await InvokeOnMainThreadAsync(() =>
            {
                // Only a list of exactly three entries replaces the defaults. For null or any
                // other count, such as two entries, three default entries with Id 1 to 3 are used,
                // all active, checked and three-phase.
                if (wallbox != null && wallbox.Count == 3)
                    SetWallBoxes(wallbox);
                else
                {
                    Wallboxes = [
                           WallboxFactory.CreateWallbox(new Wallbox()
                           {
                               Id = 1,
                               Name = "WECHSELRICHTER 1",
                               IsActive = true,
                               IsChecked = true,
                               IsConfigured = false,
                               IsSelected = false,
                               IsTransmitting = false ,
                               Phase = 3
                           }),
                           WallboxFactory.CreateWallbox(new Wallbox()
                           {
                               Id = 2,
                               Name = "WECHSELRICHTER 2",
                               IsActive = true,
                               IsChecked = true,
                               IsConfigured = false,
                               IsSelected = false,
                               IsTransmitting = false,
                               Phase = 3
                           }),
                           WallboxFactory.CreateWallbox(new Wallbox()
                           {
                               Id = 3,
                               Name = "WECHSELRICHTER 3",
                               IsActive = true,
                               IsChecked = true,
                               IsConfigured = false,
                               IsSelected = false,
                               IsTransmitting = false,
                               Phase = 3
                           })
                        ];
                }               
            });
        }
        catch (Exception ex)
        {
            // A wallbox read failure goes to the injected logger, not the console.
            _logger.Exception(ex);
        }

        try
        {
            var networkState = await bleCommunication.ReadNetworkMode();
            NetworkStateValue = networkState;

        }
        catch (BleException ex)
        {
            _logger.Exception(ex);
        }
        catch (Exception ex)
        {
            _logger.Exception(ex);
        }
    }

    /// <summary>
    /// Reusing the existing collection instance, when there is one, means anything already holding
    /// it sees the new entries.
    /// </summary>
    private void SetWallBoxes(List<WallBoxMsg> wallboxValues)
    {
        if (Wallboxes == null)
            Wallboxes = [];
        else
            Wallboxes.Clear();

        // Object initializers run in order, so Id takes i and then i is incremented; the name
        // therefore uses i - 1. The first entry gets Id 1 and the name "WECHSELRICHTER 1". Only
        // the active and checked flags come from the message; the other flags are reset and the
        // phase is fixed at 3.
        int i = 1;
        foreach (var wallbox in wallboxValues)
        {
            var view = new Wallbox()
            {
                Id = i++,
                Name = $"WECHSELRICHTER {i - 1}",
                IsActive = wallbox.isActive,
                IsChecked = wallbox.IsChecked,
                IsConfigured = false,
                IsSelected = false,
                IsTransmitting = false,
                Phase = 3
            };

            Wallboxes.Add(WallboxFactory.CreateWallbox(view));
        }
    }

    public async Task SaveWifiEdit()
    {
        if (IsNetworkSet)
        {
            Console.WriteLine($"Ssid: {Ssid}");
            // State is 0x00 when Wi-Fi is disabled in the form, otherwise 0x01; ConfigFlag comes
            // from the same mapper call used by every save.
            WifiValues = new WifiMsg
            {
                State = WifiDisabled ? (byte)0x00 : (byte)0x01,
                Ssid = UiMapper.ToWifiSsidMsg(this),
                Password = UiMapper.ToWifiPasswordMsg(this),
                IsHidden = UiMapper.ToWifiIsSsidHidden(this),
                ConfigFlag = UiMapper.ToConfigFlag(this)
            };
            // When the device accepts the write, a full reload refreshes the caches from the
            // device. On false, WifiValues keeps the locally built message.
            bool result = await bleCommunication.SetWifi(this.WifiValues);
            if (result)
                await loadDataFromRemote(true);
        }
    }

    public async Task SaveStatusEdit()
    {
        if (IsStatusSet)
        {
            // Apart from the gate flag, this mirrors the Wi-Fi save: the status message is built,
            // sent, and followed by a reload only on success.
            StatusValues = new StatusMsg()
            {
                Ssid = UiMapper.ToStatusSsidMsg(this),
                Password = UiMapper.ToStatusPasswordMsg(this),
                WifiChannel = UiMapper.ToWifiChannelMsg(this),
                WifiPower = UiMapper.ToWifiPowerMsg(this),
                IsHidden = UiMapper.ToStatusIsSsidHidden(this),
                ConfigFlag = UiMapper.ToConfigFlag(this)
            };
            bool result = await bleCommunication.SetStatus(this.StatusValues);
            if (result)
                await loadDataFromRemote(true);
        }
    }


    public async Task SaveMobileEdit()
    {
        if (IsMobileSet)
        {
            // The disabled flag maps to State 0x00 and the enabled flag to 0x01, the same as for
            // the Wi-Fi and LAN messages.
            MobileValues = new MobileMsg
            {
                State = MobileDisabled ? (byte)0x00 : (byte)0x01,
                Apn = UiMapper.ToMobileApnMsg(this),
                Auth = UiMapper.ToMobileAuthenticationMsg(this), // PAP - 0x01, CHAP - 0x02, none - 0x00,               
                User = UiMapper.ToMobileUserMsg(this),
                Password = UiMapper.ToMobilePasswordMsg(this),
                Pin = UiMapper.ToMobilePinMsg(this),       // Personal Identification Number
                Puk = UiMapper.ToMobilePukMsg(this),
                ConfigFlag = UiMapper.ToConfigFlag(this)
            };
            bool result = await bleCommunication.SetMobile(this.MobileValues);
            if (result)
                await loadDataFromRemote(true);
        }
    }

    public async Task SaveLanEdit()
    {
        if (IsLANSet)
        {
            LanValues = new LanMsg
            {
                State = LanDisabled ? (byte)0x00 : (byte)0x01,
                IsStaticIP = UiMapper.ToIsStaticIpMsg(this),
                IpAddress = UiMapper.ToLanIpAddressMsg(this),
                Netmask = UiMapper.ToLanNetmaskMsg(this),
                Gateway = UiMapper.ToLanGatewayMsg(this),
                DNS = UiMapper.ToLanDnsMsg(this),
                ConfigFlag = UiMapper.ToConfigFlag(this)
            };
            await bleCommunication.SetLan(this.LanValues);
        }
    }
    public async Task SaveWallboxEdit()
    {
        if (IsWallboxSet)
        {
            // Every wallbox is converted with the same WallboxLength. The messages are then sent
            // one at a time in list order, and each send is awaited before the next one starts.
            var wallboxList = Wallboxes.Select(wb => new WallBoxMsg(wb, WallboxLength)).ToList();

            // Send each wallbox separately over BLE
            foreach (var wallbox in wallboxList)
            {
                await bleCommunication.SetWallbox(wallbox);
            }

            // After the flag is cleared, a later SaveWallboxEdit does nothing until
            // loadWallboxData sets the flag again.
            IsWallboxSet = false;
        }
    }




    public async Task loadDataFromRemote(bool IsReload)
    {
        // Progress is 0.2 while the load runs and 0.3 after it. If LoadDataService throws, the
        // value stays at 0.2.
        this.NavigationProgress = 0.2;
        await LoadDataService(IsReload);           
        this.NavigationProgress = 0.3;

    }

    public void loadWifiData()
    {
        // A fixed string tags the active frame. The form is filled only once per flag. While
        // WifiValues is null, because the read failed or has not finished, the flag stays false so
        // a later call tries again.
        CurrentSlectedFrame = "WIFI";
        if (!IsWifiSet && WifiValues != null)
        {
            SetWifiData();
            IsWifiSet = true;
        }
    }

    public void loadMobileData()
    {
        // Follows the same once-only pattern as loadWifiData, keyed on MobileValues and
        // IsMobileSet.
        CurrentSlectedFrame = "MOBILE";
        if (!IsMobileSet && MobileValues != null)
        {
            SetMobileData();
            IsMobileSet = true;
        }
    }

    public void loadLanData()
    {
        CurrentSlectedFrame = "LAN";
        if (!IsLANSet && LanValues != null)
        {
            SetLANData();
            IsLANSet = true;
        }
    }

    public void loadStatusData()
    {
        CurrentSlectedFrame = "STATUS";
        if (!IsStatusSet && StatusValues != null)
        {
            SetStatusData();
            IsStatusSet = true;
        }
    }

    public void loadWallboxData()
    {
        CurrentSlectedFrame = "WALLBOX";
        // Unlike the other frames, no cached message is needed here; the flag alone enables
        // SaveWallboxEdit.
        if (!IsWallboxSet)
        {
            IsWallboxSet = true;
        }
    }

    public async Task<ResultState> SaveData()
    {
        // Returns ResultState.SuccessState without sending anything to the device.
        return await ResultState.SuccessState;
    }

    public async Task CancelChanges(int selectedSegment)
    {
        // Does nothing until the network form has been set.
        if (!IsNetworkSet)
            return;
        // Segment indices are 0 for Wi-Fi, 1 for mobile, 2 for LAN and 3 for status; any other
        // value does nothing. Each case clears the cached message, reloads from the device and
        // refills the form, which discards the local edits.
        switch (selectedSegment)
        {
            case 0:
                WifiValues = null;
                await loadDataFromRemote(true);
                SetWifiData();
                break;
            case 1:
                MobileValues = null;
                await loadDataFromRemote(true);
                SetMobileData();
                break;
            case 2:
                LanValues = null;
                await loadDataFromRemote(true);
                SetLANData();
                break;
            case 3:
                StatusValues = null;
                await loadDataFromRemote(true);
                SetStatusData();
                break;
        }


    }
    #endregion

    #region Private Methods
    protected override async Task ProcessNetworkChanges()
    {
        return;
    }

    protected override void OnChangeMade(string propertyName)
    {
    }


    #endregion
}
