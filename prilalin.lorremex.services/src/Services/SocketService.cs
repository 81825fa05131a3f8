/*
 * Wraps the socket API resource for socket-level reads and commands, mapping API contracts to DTOs
 * on the way out and DTOs to contracts on the way in. Remote info reads replace a missing charge
 * session id with zero. Starting a smart tariff session checks connectivity first and fails fast
 * with ConnectivityException instead of calling the API. Command authorisations are fetched and
 * mapped with no further processing.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.services.Resources;
using Microsoft.Extensions.Logging;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.Services
{
    public class SocketService : ISocketService
    {
        private readonly ILogger<SocketService> _logger;
        private readonly IConnectionService _connectionService;
        private readonly ISocketApiResource _socketApiResource;
        private readonly IMapper _mapper;

        public SocketService(IMapper mapper, ILogger<SocketService> logger, IConnectionService connectionService, ISocketApiResource socketApiResource)
        {
            _mapper = mapper;
            _logger = logger;
            _connectionService = connectionService;
            _socketApiResource = socketApiResource;
        }

        public async Task<SocketRemoteInfoDto> GetSocketRemoteInfoAsync(string socketSerialNumber, bool includeEcoInfo = true, bool includeNextSchedule = true)
        {
            var socketRemoteInfo = await _socketApiResource.GetSocketRemoteInfo(socketSerialNumber, includeEcoInfo, includeNextSchedule);

            var mappedSocketRemoteInfo = _mapper.Map<SocketRemoteInfoDto>(socketRemoteInfo);

            // The null-conditional guards against the mapper returning null; a session present
            // without an id is given 0, so a mapped session with SessionId null leaves this method
            // with SessionId 0.
            if (mappedSocketRemoteInfo?.ChargeSessionDto != null && mappedSocketRemoteInfo.ChargeSessionDto.SessionId == null)
            {
                mappedSocketRemoteInfo.ChargeSessionDto.SessionId = 0;
            }

            return mappedSocketRemoteInfo;
        }

        public async Task StartSmartTariffSession(string socketSerialNumber, SmartTariffSessionRequestDto sessionRequestDto)
        {
            // Checked before mapping, so an offline device throws without touching the API;
            // exceptions from the resource call itself are not caught here.
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            var sessionRequestContract = _mapper.Map<SmartTariffSessionRequestContract>(sessionRequestDto);

            await _socketApiResource.StartSmartTariffSession(socketSerialNumber, sessionRequestContract);
        }

        public async Task<SocketCommandAuthorizationsDto> GetSocketCommandAuthorizationsAsync(string socketSerialNumber, Resources.ISocketApiResource.SocketCommandsCompatibilityCheckMode checkMode)
        {
            var socketCommandAuths = await _socketApiResource.GetSocketCommandAuthorizations(socketSerialNumber, checkMode);

            var mappedSocketCommandAuths = _mapper.Map<SocketCommandAuthorizationsDto>(socketCommandAuths);

            return mappedSocketCommandAuths;
        }
    }
}
