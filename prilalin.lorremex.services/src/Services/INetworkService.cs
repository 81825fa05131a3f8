/*
 * Declares network queries, edits, membership changes and wallbox pairing, plus five events that
 * carry StringEventArgs. Two reads take cache flags that default to false, and two
 * manageable-device queries take isAdmin, which defaults to true. Apart from the events,
 * TriggerNetworkUpdated is the only synchronous member, and it takes a network uid.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Dtos.OfflineEditDtos;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.CustomEventArgs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    public interface INetworkService
    {
        Task<IEnumerable<NetworkRegistryToUploadDto>> GetAllLocalNetworkRegistryToUpload();

        Task<NetworkDto> GetNetworkByUid(string uid);

        Task<IList<IWallboxDto>> GetMemberEvsesInNetworkByUid(string uid, string userEmail);

        Task InsertLocalNetworkRegistryToUpload(NetworkDto networkDto);

        /// <summary>
        /// isAdmin defaults to true when omitted; this method returns IEvse models, whereas the one
        /// below returns IWallboxDto for the same uid and flag.
        /// </summary>
        Task<IEnumerable<IEvse>> GetManageableEvsesInNetworkAsync(string uid, bool isAdmin = true);

        Task<IEnumerable<IWallboxDto>> GetManageableWallboxesInNetworkAsync(string uid, bool isAdmin = true);

        Task CacheManageableEvseInNetworkAsync(NetworkEvsesDto favouritesNetworkEvses);

        Task<IList<IWallboxDto>> GetMyWallboxInNetworkByUidAsync(string uid);

        Task<IList<NetworkWithManagementDto>> GetNetworkListAsync(bool cache = false);

        /// <summary>
        /// checkDeviceIsInBucketNetwork defaults to false when omitted.
        /// </summary>
        Task<NetworkDto> GetNetworkByEvse(string serialNumber, bool checkDeviceIsInBucketNetwork = false);

        /// <summary>
        /// The upload data argument defaults to null and may be omitted.
        /// </summary>
        Task UpdateNetworkAsync(NetworkDto networkDto, NetworkDataToUploadDto networkToUploadDataDto = null);

        Task InsertNetworkAsync(NetworkDto networkDto);

        Task DeleteNetworkAsync(string networkUid);

        /// <summary>
        /// Both cache and forceCache default to false, so omitting them sets neither flag.
        /// </summary>
        Task<IList<MemberDto>> GetAllMembersInNetworkAsync(NetworkDto networkDto, bool cache = false, bool forceCache = false);

        /// <summary>
        /// wbSerialNumbers is optional and defaults to null; the role is passed as a MemberRole
        /// value.
        /// </summary>
        Task AddMemberToNetworkAsync(string networkUid, string userEmailToAdd, MemberRole memberRole, IEnumerable<string> wbSerialNumbers = null);

        Task RemoveMemberFromNetworkAsync(MemberDto member);

        /// <summary>
        /// Add Local wallbox and relation with bucket network
        /// </summary>
        Task AddWallboxToBucket(string serialNumber);

        Task RemoveWallboxFromNetworkAsync(string serialNumber, string networkUid);

        Task<MemberDto> ChangeMemberRoleInNetworkAsync(MemberDto memberDto, MemberRole role);

        Task<int[]> GetAvailableSlaveIds(NetworkDto networkDto);

        Task PairEvse(IWallboxDto wallboxDto, NetworkDto networkDto, bool updateLocalWb);

        /// <summary>
        /// selfConsumptionEnabledOutOfTimeSlot is a nullable bool, so callers can pass null along
        /// with the schedules.
        /// </summary>
        Task SetEcoTypeSchedule(string networkUid, IEnumerable<ScheduleDto> schedules, bool? selfConsumptionEnabledOutOfTimeSlot);

        Task SetEcoType(string networkUid, common.Dtos.Types.EcoModeType ecoMode);

        Task UpdateEvseRechargeModality(string serialNumber, UpdateEvseRechargeModalityDto updateEvseRechargeModalityDto, string networkUid);

        void TriggerNetworkUpdated(string networkUid);

        event EventHandler<StringEventArgs> OnNetworkUpdated;

        event EventHandler<StringEventArgs> OnNetworkDeleted;

        event EventHandler<StringEventArgs> OnNetworkInserted;

        event EventHandler<StringEventArgs> OnNetworkMembersUpdated;

        event EventHandler<StringEventArgs> OnNetworkMemberRoleUpdated;
    }
}
