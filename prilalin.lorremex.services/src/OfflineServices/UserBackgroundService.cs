/*
 * Keeps the local user store in step with the remote user API while a connection exists.
 * InnerNormalizeUserAsync pulls the user by email, then inserts or updates the local row matched
 * by identity id and marks it delivered. CheckAndPutUserAttributesAsync pushes a local user to the
 * API when a pending "ASSET" attribute row flags it, then deletes that row so the user is not
 * pushed twice. Both methods return false while offline.
 */
using AutoMapper;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Models;
using prilalin.lorremex.services.ApiContracts.Request;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services;
using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.services.OfflineServices
{
    public class UserBackgroundService : IUserBackgroundService
    {
        private readonly ILogger<UserBackgroundService> _logger;
        private readonly IUserRepository _userRepository;
        private readonly IUserService _userService;
        private readonly IAttributeRepository _attributeRepository;
        private readonly IUserApiResource _userApiResource;
        private readonly IConnectionService _connectionService;
        private readonly IMapper _mapper;
        private readonly IPrilalinMessagingCenter _messagingCenter;

        public UserBackgroundService(
            ILogger<UserBackgroundService> logger,
            IUserRepository userRepository,
            IAttributeRepository attributeRepository,
            IMapper mapper,
            IUserApiResource userApiResource,
            IPrilalinMessagingCenter messagingCenter,
            IConnectionService connectionService,
            IUserService userService)
        {
            _logger = logger;
            _userRepository = userRepository;
            _attributeRepository = attributeRepository;
            _mapper = mapper;
            _userApiResource = userApiResource;
            _messagingCenter = messagingCenter;
            _connectionService = connectionService;
            _userService = userService;
        }

        public async Task<bool> InnerNormalizeUserAsync(string identityId, string email)
        {
            if (_connectionService.IsDisconnected())
            {
                return false;
            }

            // An empty email cannot be looked up remotely, so listeners receive an integrity error
            // message and the method returns false.
            if (string.IsNullOrEmpty(email))
            {
                _messagingCenter.Send(UserMessage.Create(GetType(), UserMessages.UserIntegrityErrorCheck));
                return false;
            }

            return await PostUserAsync(email);
        }

        public async Task<bool> CheckAndPutUserAttributesAsync(User user)
        {
            if (_connectionService.IsDisconnected())
            {
                return false;
            }

            // user.Id must have a value. The attribute row keyed by it flags that the user still
            // needs pushing, and if no row exists there is nothing to do.
            repositories.Models.Attribute attribute = await _attributeRepository.GetByLocalId("ASSET", user.Id.Value);

            if (attribute == default)
            {
                return false;
            }

            // With no remote entity id yet, the push only goes ahead if the local user it refers
            // to still exists. In every early false return the attribute row is kept.
            if (string.IsNullOrEmpty(attribute.EntityId))
            {
                if(await _userRepository.GetAsync(attribute.LocalEntityId) == default )
                    return false;
            };

            var updateUserRequestContract = _mapper.Map<UpdateUserRequestContract>(user);
            await _userApiResource.UpdateUser(updateUserRequestContract);

            // The row is deleted only after UpdateUser returns, so an exception from that call
            // propagates and leaves the row for a later attempt.
            await _attributeRepository.DeleteAsync(attribute);
            return true;


        }

        private async Task<bool> PostUserAsync(string userEmail)
        {
            // Any failure in fetching, mapping or saving is logged and reported as false rather
            // than thrown.
            try
            {
                var fetchedUser = await _userApiResource.GetUserByEmail(userEmail, common.Requests.PrivacyComponent.Prilalin);

                var userDto = _mapper.Map<UserDto>(
                             fetchedUser);

                var localUserToUpdate = _mapper.Map<repositories.Models.User>(userDto);
                // The remote id and identity id come from the API contract, and Delivered marks
                // the row as already matching the server.
                localUserToUpdate.EntityId = fetchedUser.Id;
                localUserToUpdate.Delivered = true;
                localUserToUpdate.IdentityId = fetchedUser.IdentityId;

                // Existence is checked by identity id: a user already stored under it is updated,
                // otherwise the user is inserted.
                var oldUser = await _userRepository.GetUserByIdentityIdAsync(userDto.UserAttribute.IdentityId);

                if (oldUser == default)
                {
                    await _userRepository.InsertAsync(localUserToUpdate);
                }
                else
                {
                    await _userRepository.UpdateAsync(localUserToUpdate);
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.LogError("{@Exception}", e);
                return false;
            }
        }
    }
}
