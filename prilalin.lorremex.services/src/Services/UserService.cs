/*
 * Manages the signed-in user: reading the profile from the remote API with a local database
 * fallback, writing updates both locally and remotely, deleting the account, and fetching the
 * user's vehicle. The current email and identity id come from secure storage; the identity id keys
 * local user lookups and the email keys remote ones. Updates go to the local user table first,
 * then to a pending attribute row that is deleted only after the remote update returns, so offline
 * edits are left in the attribute table. Subscribers are held through weak event managers, and
 * UserUpdated fires after each completed update.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Extensions;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.Resources;
using Microsoft.Extensions.Logging;
using AttributeEntity = prilalin.lorremex.repositories.Models.Attribute;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.common.Requests;
using prilalin.lorremex.services.CustomEventArgs;

namespace prilalin.lorremex.services.Services;

public class UserService : IUserService
{
    public event EventHandler UserUpdated
    {
        add => _weakEventManager.AddEventHandler(value);
        remove => _weakEventManager.RemoveEventHandler(value);
    }
    public event EventHandler<LanguageDtoEventArgs> LanguageChanged
    {
        add => _weakEventManagerLanguage.AddEventHandler(value);
        remove => _weakEventManagerLanguage.RemoveEventHandler(value);
    }


    private readonly ILogger<UserService> _logger;
    private readonly IConnectionService _connectionService;
    private readonly IMapper _mapper;
    private readonly IUserRepository _userRepository;
    private readonly IAttributeRepository _attributeRepository;
    private readonly IUserApiResource _userApiResource;
    private readonly IWeakEventManager _weakEventManager;
    private readonly ISecureStorageHelper _secureStorageHelper;
    private readonly IWeakEventManager<LanguageDtoEventArgs> _weakEventManagerLanguage;

    public UserService(ILogger<UserService> logger,
        IConnectionService connectionService, IMapper mapper,
        IUserRepository userRepository,
        IAttributeRepository attributeRepository,
        IUserApiResource userApiResource,
        ISecureStorageHelper secureStorageHelper,
        IWeakEventManager weakEventManager,
        IWeakEventManager<LanguageDtoEventArgs> weakEventManagerLanguage)
    {
        _logger = logger;
        _connectionService = connectionService;
        _mapper = mapper;
        _userRepository = userRepository;
        _attributeRepository = attributeRepository;
        _userApiResource = userApiResource;
        _secureStorageHelper = secureStorageHelper;
        _weakEventManager = weakEventManager;
        _weakEventManagerLanguage = weakEventManagerLanguage;
    }

    /// <summary>
    /// Finds the local row by the identity id in secure storage rather than by email, so it returns
    /// the cached profile of whoever is signed in; whatever the repository returns for no match
    /// goes straight to the mapper.
    /// </summary>
    private async Task<UserDto> GetLocalUser()
    {
        var identityId = await _secureStorageHelper.GetCurrentUserIdentityIdAsync();

        var localUserMap = await _userRepository.GetUserByIdentityIdAsync(identityId);

        return _mapper.Map<UserDto>(localUserMap);
    }

    /// <summary>
    /// Falls back to the local user when disconnected and when the remote call throws anything
    /// other than not-found; a not-found result comes back as null and is returned without the
    /// local fallback.
    /// </summary>
    private async Task<UserDto> InnerGetUserByEmailAsync(string email)
    {
        //No connection get Local
        if (_connectionService.IsDisconnected())
        {
            return await GetLocalUser();
        }

        UserDto? userDto;
        try
        {
            //try to get on TB
            userDto = await GetByEmailOnTbAsync(email);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetUserByEmailAsync), ex);
            userDto = await GetLocalUser();
        }

        return userDto;
    }

    /// <summary>
    /// Only NotFoundException is absorbed here; other failures propagate to
    /// InnerGetUserByEmailAsync, which logs them and uses the local copy.
    /// </summary>
    private async Task<UserDto?> GetByEmailOnTbAsync(string email)
    {
        try
        {
            var userContract = await _userApiResource.GetUserByEmail(email);

            var userDto = _mapper.Map<UserDto>(userContract);

            return userDto;
        }
        catch (NotFoundException)
        {
            return null;
        }
    }

    public async Task<bool> IsUserLogged()
    {
        return await _secureStorageHelper.ExistsToken();
    }

    public async Task<string> GetCurrentUserEmail()
    {
        return await _secureStorageHelper.GetCurrentUserEmailAsync();
    }

    public async Task<UserDto> FindUserByEmailAsync()
    {
        var email = await _secureStorageHelper.GetCurrentUserEmailAsync();

        return await InnerGetUserByEmailAsync(email);
    }

    public async Task<UserDto> FindLocalUserAsync()
    {
        var userDto = await GetLocalUser();

        return userDto;
    }

    public async Task UpdateUserAsync(UserDto userDto, LanguageDto? languageDto = null)
    {
        //Get id of LocalUser
        var localUserMap = await _userRepository.FindUserByEmailAsync(userDto.Email)
            ?? throw new Exception("User dont found in local DB");
        var localUserMapId = localUserMap.Id;

        //update local with new data
        localUserMap = _mapper.Map<User>(userDto);
        //entity need to be updated with old local id
        localUserMap.Id = localUserMapId;
        await _userRepository.UpdateAsync(localUserMap);

        //save modification on sqlite to be sync with offline
        var userMap = _mapper.Map<User>(userDto);
        // The attribute is built from a fresh mapping of the DTO and tied to the local id, so it
        // refers to the same row that was just updated.
        var attribute = userMap.GetAttribute(localUserMap.Id!.Value);

        // Looking up by entity type and local id lets an earlier pending row be overwritten
        // instead of a second one being inserted for the same user.
        var attributeToUpdate = await _attributeRepository.GetByLocalId("ASSET", localUserMap.Id!.Value);
        if (attributeToUpdate == null)
        {
            await _attributeRepository.InsertAsync(attribute);
        }
        else
        {
            // Only the payload and entity id are copied, so the existing row keeps its own key.
            attributeToUpdate.Attributes = attribute.Attributes;
            attributeToUpdate.EntityId = attribute.EntityId;
            await _attributeRepository.UpdateAsync(attributeToUpdate);
        }

        //send to TB if connected
        if (!_connectionService.IsDisconnected())
        {
            var userRequestContract = _mapper.Map<UpdateUserRequestContract>(userDto);

            // If this call throws, the exception leaves the method, the pending attribute row
            // stays and no event is raised.
            await _userApiResource.UpdateUser(userRequestContract);

            //remove sqlite inconsistency when TB has been updated (avoid send twice)
            await _attributeRepository.DeleteAsync(attribute);
        }

        TriggerUserUpdated(languageDto);
    }

    /// <summary>
    /// The remote account is deleted first and the local row only after that succeeds; a
    /// NotFoundException in this block yields false, while other exceptions reach the caller.
    /// </summary>
    public async Task<bool> DeleteUser(UserDto userDto)
    {
        try
        {
            await _userApiResource.DeleteUser(userDto.Email);

            var userMap = await _userRepository.GetUserByIdentityIdAsync(userDto.UserAttribute.IdentityId);

            await _userRepository.DeleteAsync(userMap);

            return true;
        }
        catch (NotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// UserUpdated is raised on every call, LanguageChanged only when a language is supplied,
    /// carrying it in the event arguments.
    /// </summary>
    private void TriggerUserUpdated(LanguageDto? languageDto = null)
    {
        _weakEventManager.RaiseEvent(this, eventName: nameof(UserUpdated));

        if (languageDto != null)
        {
            _logger.LogDebug("raising event for change language at runtime");

            _weakEventManagerLanguage.RaiseEvent(this, new LanguageDtoEventArgs(languageDto), eventName: nameof(LanguageChanged));
        }
    }

    public async Task<VehicleDto> FindVehicleByUserEmailAsync()
    {
        var email = await _secureStorageHelper.GetCurrentUserEmailAsync();

        return await InnerGetVehicleByUserEmailAsync(email);
    }

    /// <summary>
    /// Unlike the user lookup there is no local fallback: disconnected throws
    /// ConnectivityException, and any failure of the remote call or the mapping is logged and
    /// yields null.
    /// </summary>
    private async Task<VehicleDto> InnerGetVehicleByUserEmailAsync(string email)
    {
        //No connection
        if (_connectionService.IsDisconnected())
            throw new ConnectivityException();

        VehicleDto? vehicleDto = null;
        try
        {
            //try to get on TB
            var vehicleContract = await _userApiResource.GetVehicleByEmail(email);

            vehicleDto = _mapper.Map<VehicleDto>(vehicleContract);
        }
        catch (Exception ex)
        {
            _logger.LogError("{@Method} {@Exception}", nameof(InnerGetVehicleByUserEmailAsync), ex);
        }

        return vehicleDto;
    }
}
