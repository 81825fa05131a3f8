/*
 * Shows the details of one charge session: OnNavigatedTo unpacks the navigation payload into
 * observable properties, then SetInitialValues derives the elapsed duration, local start time,
 * authorizer name and authorization method text for binding. Busy state wraps the whole load, and
 * failures from either step are passed to ManageExceptionAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.common.Dtos;
using System;
using System.Threading.Tasks;
using prilalin.lorremex.common;
using prilalin.lorremex.services.Services;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.MessagesCenter;
using MauiClipboard = Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.Features.Wallbox.Details
{
    public partial class SessionDetailsViewModel : BaseViewModel
    {
        private readonly ISocketService _socketService;

        [ObservableProperty]
        private UserDto _user;

        [ObservableProperty]
        private IWallboxDto _wallbox;

        [ObservableProperty]
        private ChargeSessionDto _chargeSessionDto;

        [ObservableProperty]
        private DateTime _adjustedStartTime;

        [ObservableProperty]
        private string _userAuthorizer;

        [ObservableProperty]
        private string _authorizationMethod;

        [ObservableProperty]
        private string _duration;

        private Sockets _socket;

        public SessionDetailsViewModel(
            ISendMessages sender,
            IConnectionService connectionService,
            ISocketService socketService) : base(sender, connectionService, null)
        {
            _socketService = socketService;
        }

        public override async Task OnNavigatedTo(object data)
        {
            // A null payload casts to null and then fails on the first property read inside the
            // try, where it is handled; a payload of another type throws here, before the try.
            var sessionDetailsDto = (SessionDetailsDto)data;
            SetBusy();

            try
            {
                Wallbox = sessionDetailsDto.WallboxDto;
                User = sessionDetailsDto.UserDto;
                ChargeSessionDto = sessionDetailsDto.ChargeSessionDto;
                _socket = sessionDetailsDto.CurrentSocket;

                // Runs only after all four fields are assigned, because it reads ChargeSessionDto
                // and Wallbox.
                await SetInitialValues();
            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex, true, true);
            }
            finally
            {
                SetNotBusy();
            }
        }

        private async Task SetInitialValues()
        {
            try
            {
                // StartTime is treated as UTC whatever its Kind, so the elapsed time is measured
                // against the current instant.
                var startTimeUtc = DateTime.SpecifyKind(ChargeSessionDto.StartTime, DateTimeKind.Utc);
                var offset = new DateTimeOffset(ChargeSessionDto.StartTime);
                var diff = DateTimeOffset.Now.Subtract(startTimeUtc);

                // Hours come from TotalHours so a session longer than a day keeps counting up, and
                // minutes are the remainder; for 26 hours 7 minutes elapsed this gives "26h 07m".
                Duration = $"{(int)diff.TotalHours:D2}h {(int)diff.Minutes:D2}m";
                AdjustedStartTime = ChargeSessionDto.StartTime.ToLocalTime();
                // Falls back to the localized "NA" text when the session has no user.
                UserAuthorizer = ChargeSessionDto.User is not null ? ChargeSessionDto.User.UserName + " " + ChargeSessionDto.User.UserSurname : Localizator.Instance["NA"];

                // A user with no email and an RFID serial number that passes SafeAny is shown by
                // the card's name.
                if (ChargeSessionDto.User is not null &&
                     ChargeSessionDto.User.UserEmail is null &&
                     ChargeSessionDto.User.RFIDSerialNumber.SafeAny()) 
                {
                    AuthorizationMethod = ChargeSessionDto.User.RFIDName;
                    return;
                }

                // A user with an email but no RFID serial number maps to the localized app portal
                // text.
                if (ChargeSessionDto.User is not null &&
                     ChargeSessionDto.User.RFIDSerialNumber is null &&
                     ChargeSessionDto.User.UserEmail.SafeAny())
                {
                    
                    AuthorizationMethod = Localizator.Instance["AppPortal"];
                    return;
                }

                // No user on a wallbox set to autostart means free charging; any other combination
                // leaves AuthorizationMethod unchanged.
                if (ChargeSessionDto.User is null && 
                    Wallbox.WallboxAttribute.Autostart)
                {
                    AuthorizationMethod = Localizator.Instance["FreeCharging"];
                }

            }
            catch (Exception ex)
            {
                await ManageExceptionAsync(ex, true, true);
            }
        }
    }
}
