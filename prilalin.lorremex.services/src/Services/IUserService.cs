using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.services.CustomEventArgs;
using System;
using System.Threading.Tasks;

namespace prilalin.lorremex.services.Services
{
    /// <summary>
    /// Contract for the logged-in user, with events for user and language changes.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Raised with no payload, so listeners must read the user again.
        /// </summary>
        event EventHandler UserUpdated;
        /// <summary>
        /// Carries the new language in LanguageDtoEventArgs.
        /// </summary>
        event EventHandler<LanguageDtoEventArgs> LanguageChanged;

        /// <summary>
        /// Returns the logged in user or null if not logged.
        /// Get from local storage
        /// </summary>
        Task<UserDto> FindLocalUserAsync();

        /// <summary>
        /// Get the <see cref="UserDto"/> from user email CURRENT SESSION or NULL if error
        /// first check in local, then call to API; if API is successful also store to local 
        /// </summary>
        Task<UserDto> FindUserByEmailAsync();

        /// <summary>
        /// Get the current user's <see cref="VehicleDto"/> associated with the user email
        /// first check in local, then call to API; if API is successful also store to local 
        /// </summary>
        /// <returns>a <see cref="VehicleDto"/>, otherwise null</returns>
        Task<VehicleDto> FindVehicleByUserEmailAsync();

        /// <summary>
        /// User profile update
        /// Update only in local 
        /// </summary>
        /// <param name="userDto">a <see cref="UserDto"/> with the updated user data to update</param>        
        /// <param name="languageDto"><see cref="LanguageDto"/> a language to update for the user used as current language</param>
        Task UpdateUserAsync(UserDto userDto, LanguageDto languageDto = null);

        /// <summary>
        /// Check if the user is logged
        /// </summary>
        /// <returns>returns true or false</returns>
        Task<bool> IsUserLogged();

        /// <summary>
        /// Retrieve the email of the current logged user
        /// </summary>
        /// <returns>The email of the current logged user or Empty if not user is logged</returns>
        Task<string> GetCurrentUserEmail();

        /// <summary>
        /// this method delete the current user from local and clean all local relationship
        /// </summary>
        Task<bool> DeleteUser(UserDto userDto);
    }
}
