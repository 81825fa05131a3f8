using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.Types;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class PairScanViewModel : BaseViewModel
{
    private static readonly char[] FieldSeparators = { ';', ',', '|', '&', '\n', '\r', '\t' };
    private static readonly char[] KeySeparators = { '=', ':' };

    private NetworkDto Network { get; set; }

    private IList<IWallboxDto> Wallboxes { get; set; }

    /// <summary>
    /// The camera reports a code on every frame it sees; while one is being handled the others are
    /// dropped, and the flag clears when the user comes back to this page.
    /// </summary>
    private bool _isHandlingCode;

    public PairScanViewModel(ISendMessages sender, IConnectionService connectionService) : base(sender, connectionService)
    {
    }

    public override Task OnNavigatedTo(object parameters)
    {
        var dto = (PairScanDto)parameters;
        Network = dto.Network;
        Wallboxes = dto.Wallboxes;
        _isHandlingCode = false;

        return base.OnNavigatedTo(parameters);
    }

    public override Task OnNavigatedBack(object parameters)
    {
        if (parameters is NetworkDto network)
        {
            Network = network;
        }

        _isHandlingCode = false;
        return base.OnNavigatedBack(parameters);
    }

    /// <summary>
    /// PairIntro reads the network back from the pop, so it is always handed back.
    /// </summary>
    public override async Task NavigateBack()
    {
        await Pop(Network);
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BarcodeDetected(string code)
    {
        if (_isHandlingCode)
        {
            return;
        }

        _isHandlingCode = true;
        try
        {
            if (!TryReadCode(code, out var serial, out var puk))
            {
                await DisplayAlert(Localizator.Instance["Warning"], Localizator.Instance["WizardMissingSerialNumberPuk"], Localizator.Instance["Ok"]);
                _isHandlingCode = false;
                return;
            }

            // The code only fills serial and PUK: the manual entry page shows them, takes the
            // optional name and runs the same checks as a typed entry.
            await PushHelper.PushPairSerialManually(this, PairSerialManuallyDto.Create(CreatePairingWallbox(serial, puk)));
        }
        catch (Exception ex)
        {
            _isHandlingCode = false;
            await ManageExceptionAsync(ex);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task EnterManually()
    {
        try
        {
            _isHandlingCode = true;
            await PushHelper.PushPairSerialManually(this, PairSerialManuallyDto.Create(CreatePairingWallbox(null, null)));
        }
        catch (Exception ex)
        {
            _isHandlingCode = false;
            await ManageExceptionAsync(ex);
        }
    }

    /// <summary>
    /// In a master/slave network the new wallbox is announced as the master when the network has
    /// none yet, otherwise as a slave; the layout page decides for good later.
    /// </summary>
    private NetworkWallboxDto CreatePairingWallbox(string serial, string puk)
    {
        var operatingMode = EVSEOperationgMode.StandaloneStaticMode;
        if (Network.NetworkAttributeDto.NetworkType == NetworkType.MasterSlave)
        {
            operatingMode = Wallboxes != null && Wallboxes.Any(x => x.WallboxAttribute.OperationgMode == EVSEOperationgMode.MasterMode)
                ? EVSEOperationgMode.SlaveMode
                : EVSEOperationgMode.MasterMode;
        }

        var networkWallbox = new NetworkWallboxDto(Network, operatingMode);
        networkWallbox.Wallbox.SerialNumber = serial;
        networkWallbox.Wallbox.Puk = puk;
        return networkWallbox;
    }

    /// <summary>
    /// Reads serial number and PUK from the text of a wallbox code. Accepted: two plain fields
    /// ("23DB070001;0123456789", also separated by ',', '|', '&amp;', blanks or line breaks), named
    /// fields ("SN=23DB070001;PUK=0123456789", keys SN, S/N, SERIAL, SERIALNUMBER and PUK, with '='
    /// or ':'), and a link whose query carries the named fields. Returns false unless both are found.
    /// </summary>
    public static bool TryReadCode(string code, out string serial, out string puk)
    {
        serial = null;
        puk = null;
        if (string.IsNullOrWhiteSpace(code))
        {
            return false;
        }

        var queryStart = code.IndexOf('?');
        var text = queryStart >= 0 ? code[(queryStart + 1)..] : code;
        var unnamed = new Queue<string>();
        foreach (var field in text.Split(FieldSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var keyEnd = field.IndexOfAny(KeySeparators);
            if (keyEnd < 0)
            {
                foreach (var value in field.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    unnamed.Enqueue(value);
                }

                continue;
            }

            var named = field[(keyEnd + 1)..].Trim();
            switch (field[..keyEnd].Trim().ToUpperInvariant())
            {
                case "PUK":
                    puk = named;
                    break;
                case "SN":
                case "S/N":
                case "SERIAL":
                case "SERIALNUMBER":
                    serial = named;
                    break;
            }
        }

        if (string.IsNullOrEmpty(serial) && unnamed.Count > 0)
        {
            serial = unnamed.Dequeue();
        }

        if (string.IsNullOrEmpty(puk) && unnamed.Count > 0)
        {
            puk = unnamed.Dequeue();
        }

        return !string.IsNullOrEmpty(serial) && !string.IsNullOrEmpty(puk);
    }
}
