/*
 * Runs one wallbox-pairing wizard step. Navigation supplies the wallbox, and autostart is switched
 * on by default. Next writes the autostart choice into the wallbox's attributes and then pushes
 * the pair-success step, while Back pops this page. Any exception from either command is passed to
 * ManageExceptionAsync instead of escaping.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Dto;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Wallbox.Wizard;

public partial class BlockUnblockPairViewModel(ISendMessages sender, IConnectionService connectionService) : BaseViewModel(sender, connectionService)
{
    [ObservableProperty] private NetworkWallboxDto _networkWallboxDto;
    [ObservableProperty] private bool _autostart;

    public override async Task OnNavigatedTo(object parameters)
    {
        // A parameter of any other type makes this cast throw.
        var dto = (BlockUnblockPairDto)parameters;
        this.NetworkWallboxDto = dto.NetworkWallbox;

        this.Autostart = true;
    }

    /// <summary>
    /// With concurrent execution disabled, repeated taps cannot start a second pop while one is
    /// still pending.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync()
    {
        try
        {
            await Pop();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task NextAsync()
    {
        try
        {
            await InnerNext();
        }
        catch (Exception e)
        {
            await ManageExceptionAsync(e);
        }
    }
    
    private async Task InnerNext()
    {
        // This runs before the success DTO is built, so the next step receives the user's choice.
        NetworkWallboxDto.Wallbox.WallboxAttribute.Autostart = Autostart;

        await PushHelper.PushPairSuccess(this, PairSuccessDto.Create(NetworkWallboxDto));
    }
}
