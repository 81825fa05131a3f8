/*
 * Wraps the remote RFID resource for listing, checking, creating, updating and deleting RFID tags
 * and their links to wallboxes. Every public method first asks the connection service whether the
 * device is offline. Only the two network-list lookups may then fall back to the cache; all the
 * others throw ConnectivityException. A NotFoundException from the resource becomes an empty array
 * or null instead of surfacing. Write operations raise a named event through the weak event
 * manager only after the resource call returns, and CheckRfid combines GetNetworkRfids and
 * GetRfidBySerialNumber into one verdict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.repositories.Helpers;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.Resources;

namespace prilalin.lorremex.services.Services
{
    public class RfidService : IRfidService
    {
        private readonly IRfidResource _rfidResource;
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Read and written only under the rfids-in-network key. GetNetworkRfids fills it, and both
        /// network lookups read it while offline.
        /// </summary>
        private readonly ICacheRepository _cacheRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Holds the handlers of the four events declared below; RaiseEvent is called with the
        /// event's name.
        /// </summary>
        private readonly IWeakEventManager _weakEventManager;

        public RfidService(IRfidResource rfidResource, IConnectionService connectionService,
            ICacheRepository cacheRepository,
            IMapper mapper, IWeakEventManager weakEventManager)
        {
            _rfidResource = rfidResource;
            _connectionService = connectionService;
            _cacheRepository = cacheRepository;
            _mapper = mapper;
            _weakEventManager = weakEventManager;
        }

        public async Task<string[]> GetRfidWallboxes(string rfidSerialNumber, string networkUid)
        {
            // There is no cache path here, so an offline caller always gets ConnectivityException.
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            try
            {
                return await _rfidResource.GetRfidEvses(networkUid, rfidSerialNumber);
            }
            catch (NotFoundException)
            {
                // A not-found reply is reported to the caller as a tag with no wallboxes, an empty
                // array.
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Online calls refresh the cache on success and after a not-found, so a later offline call
        /// with useCache returns an empty list instead of throwing MissingCacheException.
        /// </summary>
        public async Task<IEnumerable<RfidDto>> GetNetworkRfids(string networkUid,
            bool useCache = false)
        {
            // GetUserNetworkRfid reads the same key, so both methods see the list stored here.
            var cacheKey = CacheKeyHelper.GetRfidsInNetworkCacheKey(networkUid);

            if (_connectionService.IsDisconnected())
            {
                if (!useCache)
                    throw new ConnectivityException();
                // With useCache false the call throws before the cache is touched. With useCache
                // true, a key that was never written online yields MissingCacheException.
                return _cacheRepository.Get<IEnumerable<RfidDto>>(cacheKey) ?? throw new MissingCacheException();
            }

            // Only way to build this list is to use the ApiContracts interface because in this way we have the EVSEs associated
            // In case the endpoint returns null for rfids
            var result = new List<RfidDto>();
            // Set only on the success and not-found paths, so the finally block caches the list
            // just for those. Any other exception propagates and leaves the previous cache entry
            // as it was.
            var completed = false;
            try
            {
                var networkRfids = (await _rfidResource.GetNetworkRfids(networkUid)).ToList();
                // Mapped items are appended to result, the same list the finally block stores in
                // the cache.
                result.AddRange(_mapper.Map<IEnumerable<RfidDto>>(networkRfids));
                completed = true;
                return result;
            }
            catch (NotFoundException e)
            {
                result = new List<RfidDto>();
                completed = true;
                return result;
            }
            finally
            {
                if (completed)
                    _cacheRepository.Add(cacheKey, result);
            }
        }

        public async Task<RfidDto> GetUserNetworkRfid(string networkUid, string associatedUser,
            bool useCache = false)
        {
            var cacheKey = CacheKeyHelper.GetRfidsInNetworkCacheKey(networkUid);

            if (_connectionService.IsDisconnected())
            {
                if (!useCache)
                    throw new ConnectivityException();
                // Offline, the cached network list is searched for the first tag whose
                // AssociatedUser equals associatedUser. If none matches the result is null, while
                // a missing cache entry throws MissingCacheException.
                return (_cacheRepository.Get<IEnumerable<RfidDto>>(cacheKey) ?? throw new MissingCacheException())
                    .FirstOrDefault(x => x.AssociatedUser == associatedUser);
            }

            try
            {
                // Online, nothing is written to the cache. Only the first mapped tag is returned,
                // and a not-found reply gives null.
                var rfids = await _rfidResource.GetUserNetworkRfids(networkUid, associatedUser);
                return _mapper.Map<IEnumerable<RfidDto>>(rfids).FirstOrDefault();
            }
            catch (NotFoundException e)
            {
                return null;
            }
        }

        public async Task<IEnumerable<RfidDto>> GetWallboxRfids(string wallBoxSerialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            try
            {
                // A not-found reply for this wallbox yields an empty array instead of an
                // exception.
                var rfidResponses = await _rfidResource.GetEvseRfids(wallBoxSerialNumber);
                return _mapper.Map<IEnumerable<RfidDto>>(rfidResponses);
            }
            catch (NotFoundException e)
            {
                return Array.Empty<RfidDto>();
            }
        }

        public async Task<RfidDto> GetUserWallboxRfid(string userEmail, string wallBoxSerialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            try
            {
                // Only the first mapped tag is returned, so any extra matches for the same user
                // and wallbox are dropped; a not-found reply gives null.
                var rfidResponse = await _rfidResource.GetUserWallboxRfids(userEmail, wallBoxSerialNumber);
                var all = _mapper.Map<IEnumerable<RfidDto>>(rfidResponse);
                return all.FirstOrDefault();
            }
            catch (NotFoundException e)
            {
                return null;
            }
        }

        public async Task<IEnumerable<RfidDto>> GetUserRfids(string userEmail)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            try
            {
                var rfidResponse = await _rfidResource.GetUserRfids(userEmail);
                return _mapper.Map<IEnumerable<RfidDto>>(rfidResponse);
            }
            catch (NotFoundException e)
            {
                return Array.Empty<RfidDto>();
            }
        }

        public async Task DeleteRfid(string rfidSerialNumber, string networkUid)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // The event is raised only when the delete call completes; if the call throws,
            // subscribers are not notified.
            await _rfidResource.DeleteRfid(networkUid, rfidSerialNumber);
            _weakEventManager.RaiseEvent(this, nameof(OnRfidDeleted));
        }

        public async Task RemoveWallboxFromRfid(string rfidSerial, string wbSerialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            await _rfidResource.RemoveEvseFromRfid(rfidSerial, wbSerialNumber);
            // Detaching a wallbox notifies OnRfidDeleted subscribers, not OnRfidWallboxesUpdated.
            _weakEventManager.RaiseEvent(this, nameof(OnRfidDeleted));
        }

        public async Task CreateRfid(string networkUid, RfidDto rfidDto, string[] evses)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // The linked wallboxes come from the evses argument rather than from rfidDto.
            var rfidContract = new RFIDContract()
            {
                Name = rfidDto.Name,
                SerialNumber = rfidDto.SerialNumber,
                AssociatedUser = rfidDto.AssociatedUser,
                CreateUser = rfidDto.CreateUser,
                Type = rfidDto.Type,
                Evses = evses
            };
            await _rfidResource.CreateRfid(networkUid, rfidContract);
            _weakEventManager.RaiseEvent(this, nameof(OnRfidInserted));
        }

        public async Task UpdateRfid(RfidDto rfidDto, string networkUid)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // Only Name and AssociatedUser from the dto, plus networkUid, are sent; the dto's
            // serial number selects which tag is updated.
            await _rfidResource.UpdateRfid(rfidDto.SerialNumber,
                new UpdateRFIDRequest()
                    { Name = rfidDto.Name, AssociatedUser = rfidDto.AssociatedUser, NetworkUid = networkUid });
            _weakEventManager.RaiseEvent(this, nameof(OnRfidUpdated));
        }

        public async Task AddEvseToRfid(string rfidSerialNumber, string evseSerialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // The request takes an array, so the single serial is wrapped in a one-element array.
            await _rfidResource.AddEvseToRfid(rfidSerialNumber,
                new AddEvseToRfidRequestContract { EvseSerialNumbers = new[] { evseSerialNumber } });
            _weakEventManager.RaiseEvent(this, nameof(OnRfidWallboxesUpdated));
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. A serial already in the network is
        /// a duplicate even if its owner is a member, and an unknown serial is new. An unowned tag
        /// is accepted, one owned by a non-member is incompatible, and anything else is accepted.
        /// Example: serial S is absent from the network and owned by user U, and U is among the
        /// members, so the result is OkRegisteredResult with that tag.
        /// </summary>
        public async Task<CheckRfidResult> CheckRfid(string serialNumber, string networkUid,
            IEnumerable<MemberDto> membersInNetwork)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            // Check the Duplicated RFID inside the Network
            var networkRfids = await GetNetworkRfids(networkUid);
            // GetNetworkRfids is called with useCache false, so this check always queries the
            // server and also refreshes the cached network list.
            if (networkRfids.Any(r => r.SerialNumber == serialNumber))
                return CheckRfidResult.DuplicatedResult();

            // Get the Rfid information
            var rfid = await GetRfidBySerialNumber(serialNumber);

            // This Rfid is new, refers to nobody and '''''can be inserted'''''
            if (rfid is null)
                return CheckRfidResult.NewRfidResult(serialNumber);

            // This RFID is free and '''''can be inserted'''''
            if (string.IsNullOrWhiteSpace(rfid.AssociatedUser))
                return CheckRfidResult.OkRegisteredResult(rfid);

            // This RFID belonged to a user outside the Network
            if (!membersInNetwork.SafeAny(u => u.User.Email == rfid.AssociatedUser))
                return CheckRfidResult.KoCompatibilityResult();

            // In all other cases, the RFID belongs to a user in the Network and '''''can be inserted'''''
            return CheckRfidResult.OkRegisteredResult(rfid);
        }

        /// <summary>
        /// Shared with CheckRfid. A not-found reply maps to null, which CheckRfid reads as a
        /// brand-new tag.
        /// </summary>
        public async Task<RfidDto> GetRfidBySerialNumber(string serialNumber)
        {
            if (_connectionService.IsDisconnected())
            {
                throw new ConnectivityException();
            }

            try
            {
                var rfid = await _rfidResource.GetRfid(serialNumber);
                return _mapper.Map<RfidDto>(rfid);
            }
            catch (NotFoundException e)
            {
                return null;
            }
        }

        /// <summary>
        /// Handlers are stored in the weak event manager instead of a delegate field; the methods
        /// above raise each event by passing its name.
        /// </summary>
        public event EventHandler OnRfidUpdated
        {
            add => _weakEventManager.AddEventHandler(value);
            remove => _weakEventManager.RemoveEventHandler(value);
        }

        public event EventHandler OnRfidDeleted
        {
            add => _weakEventManager.AddEventHandler(value);
            remove => _weakEventManager.RemoveEventHandler(value);
        }

        public event EventHandler OnRfidInserted
        {
            add => _weakEventManager.AddEventHandler(value);
            remove => _weakEventManager.RemoveEventHandler(value);
        }

        public event EventHandler OnRfidWallboxesUpdated
        {
            add => _weakEventManager.AddEventHandler(value);
            remove => _weakEventManager.RemoveEventHandler(value);
        }
    }
}
