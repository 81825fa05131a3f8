/*
 * Reads and updates CPO data through a remote resource, with no cache or offline fallback. Both
 * methods ask the connection service first and throw ConnectivityException when it reports
 * offline, so the remote call happens only when it reports a connection. GetCpos maps the returned
 * contracts to DTOs. AddEvseToCpo places the serial number in a request contract and sends it
 * along with the CPO name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.common.Requests;

namespace prilalin.lorremex.services.Services
{
    public class CpoService : ICpoService
    {
        private readonly ICpoApiResource _cpoApiResource;
        private readonly IMapper _mapper;
        private readonly IConnectionService _connectionService;

        public CpoService(ICpoApiResource cpoApiResource, IMapper mapper,IConnectionService connectionService)
        {
            _cpoApiResource = cpoApiResource;
            _mapper = mapper;
            _connectionService = connectionService;
        }

        public async Task<List<CpoDto>> GetCpos(string deviceProfileName)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            var cpoContracts = await _cpoApiResource.GetCpos(deviceProfileName);
            return _mapper.Map<List<CpoDto>>(cpoContracts);
        }

        public async Task AddEvseToCpo(string cpoName, string serialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }
            await _cpoApiResource.AddEvseToCpo(cpoName, new AddEvseToCpoRequestContract
            {
                SerialNumber = serialNumber
            });
        }
    }
}
