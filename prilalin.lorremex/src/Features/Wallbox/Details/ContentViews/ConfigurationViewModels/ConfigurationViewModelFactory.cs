namespace prilalin.lorremex.Features.Wallbox.Details.ContentViews.ConfigurationViewModels
{
    using prilalin.lorremex.common.Dtos;
    using prilalin.lorremex.common.Extensions;
    using prilalin.lorremex.common.Interfaces.Models;
    using prilalin.lorremex.services.Services;

    /// <summary>
    /// Picks the configuration view model variant for a station model.
    /// </summary>
    public static class ConfigurationViewModelFactory
    {
        /// <summary>
        /// Creates an instance of IConfigurationViewModel based on the type of IWallboxDto.
        /// </summary>
        /// <param name="wallboxDto">The wallbox DTO.</param>
        /// <param name="networkDto">The network DTO.</param>
        /// <param name="isAdmin">Indicates if the user is an admin.</param>
        /// <returns>An instance of IConfigurationViewModel.</returns>
        public static IConfigurationViewModel Create(IWallboxDto wallboxDto,
            NetworkDto networkDto,
            bool isAdmin,
            UserDto user,
            BleConnectionInfoDto bleConnectionInfoDto)
        {
            // The cast to IUrban relies on IsUrban being true only for stations that implement it;
            // anything else falls back to the default variant.
            if (wallboxDto.IsUrban())
            {
                // Both variants inherit the base view model, which reads Shell.Current.CurrentPage
                // as it is built, so call this while the details page is current.
                return new UrbanConfigurationViewModel((IUrban)wallboxDto, networkDto, isAdmin, user, bleConnectionInfoDto);
            }

            return new DefaultConfigurationViewModel(wallboxDto, networkDto, isAdmin, user, bleConnectionInfoDto);
        }
    }
}
