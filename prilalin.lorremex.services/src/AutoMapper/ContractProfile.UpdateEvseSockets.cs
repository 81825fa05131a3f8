/*
 * Registers AutoMapper maps that turn wallbox and urban device DTOs into an EVSE update request
 * and fill in its socket list. A wallbox gives exactly one socket, while an urban device gives one
 * socket for each entry in its own socket collection.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.ApiContracts;
using prilalin.lorremex.services.ApiContracts.BackOfficeApi.Responses;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.ApiContracts.Response;
using prilalin.lorremex.services.Extensions;
using AddressDto = prilalin.lorremex.common.Dtos.AddressDto;
using BusinessPartnerInfoContract = prilalin.lorremex.services.ApiContracts.BusinessPartnerInfoContract;
using prilalin.lorremex.services.ApiContracts.CitySenseApi.Response;
using prilalin.lorremex.services.ApiContracts.CitySenseApi.Request;

namespace prilalin.lorremex.services.AutoMapper
{
    public partial class ContractProfile: Profile
    {
        public ContractProfile()
        {
            // A wallbox has no socket collection, so its single socket reuses the wallbox serial
            // number.
            CreateMap<WallboxDto, UpdateEvseRequestContract>()
                .ForMember(s => s.Sockets, opt => opt.MapFrom(s => new List<UpdateSocketRequestContract>
                {
                    new()
                    {
                        // The OCPP id is read from WallboxAttribute, not from the wallbox itself.
                        SerialNumber = s.SerialNumber,
                        OcppId = s.WallboxAttribute.OcppId
                    }
                }));

            // Each urban socket keeps its own serial number and OCPP id, and an empty Sockets
            // collection gives an empty socket list.
            CreateMap<UrbanDto, UpdateEvseRequestContract>().ForMember(s => s.Sockets,
                opt => opt.MapFrom((s =>
                    s.Sockets.Select(x => new UpdateSocketRequestContract{ SerialNumber = x.SerialNumber, OcppId = x.OcppId}))));

        }
    }
}
