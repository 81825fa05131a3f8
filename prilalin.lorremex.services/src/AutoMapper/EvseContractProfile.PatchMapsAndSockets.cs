/*
 * Part of the EVSE AutoMapper profile: registers convention-based maps from patch DTOs to their
 * request contracts, and converts socket models into socket DTOs with the first one flagged as
 * primary.
 */
using AutoMapper;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Extensions;
using prilalin.lorremex.common.Interfaces.Models;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.Request;
using System.Linq;
using System.Collections.Generic;

namespace prilalin.lorremex.services.AutoMapper;

public partial class EvseContractProfile : Profile
{
    /// <summary>
    /// Each map matches properties by name with no explicit member configuration, so a property
    /// renamed on either side is silently left unmapped.
    /// </summary>
    private void CreatePatchEvseRequestContractMaps()
    {
        CreateMap<PatchConnectivityTypeForScenarioDto, PatchConnectivityTypeForScenarioRequestContract>();
        CreateMap<PatchEvseOtaDto, PatchEvseOtaRequestContract>();
        CreateMap<PatchEvseOcppDto, PatchEvseOcppRequestContract>();

        CreateMap<PatchOcppSocketDto, PatchOcppSocketRequestContract>();
    }
    
    /// <summary>
    /// Returns the sockets mapped to a SocketDto list, marking the first one as primary
    /// </summary>
    private IEnumerable<SocketDto> MapSockets(IEnumerable<ISocket> sockets)
    {
        // ToList materializes the projection so the IsPrimary flag set below stays on the returned
        // objects; a deferred Select would rebuild fresh DTOs without it on every enumeration.
        var mapped = sockets.Select(x => new SocketDto
        {
            Id = x.Id,
            SerialNumber = x.SerialNumber,
            DeviceToken = x.DeviceToken,
            EVSEIsThreePhase = x.EVSEIsThreePhase,
            LastEVSESuspensionReason = x.LastEVSESuspensionReason,
            LastEVSESystemError = x.LastEVSESystemError,
            LastSessionId = x.LastSessionId,
            LastSessionIdDateTime = x.LastSessionIdDateTime,
            LastStatus = x.LastStatus,
            EcoChargeManuallyPaused = x.EcoChargeManuallyPaused,
            LastChargingCurrentInstantL1 = x.LastChargingCurrentInstantL1,
            LastChargingCurrentInstantL2 = x.LastChargingCurrentInstantL2,
            LastChargingCurrentInstantL3 = x.LastChargingCurrentInstantL3,
            OcppId = x.OcppId,
            LastEnergy = x.LastEnergy,
            LastPower = x.LastPower,
            LastTime = x.LastTime,
            LastUId = x.LastUId,
            OperationMode = x.OperationMode,
        }).ToList();
        // First throws InvalidOperationException on empty input; for sockets A then B, A becomes
        // primary and B does not, following input order.
        mapped.First().IsPrimary = true;

        return mapped;
    }
}
