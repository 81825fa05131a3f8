/*
 * Wraps a NetworkWallboxDto together with two flags that record which factory built it. Create
 * leaves both flags false, while CreateFromWbAssociation and CreateFromNetworkConfiguration each
 * set exactly one of them to true. Because the setters are private, at most one flag is ever true.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class PowerManagementDto
    {
        private PowerManagementDto(NetworkWallboxDto networkWallbox)
        {
            NetworkWallbox = networkWallbox;
        }

        public NetworkWallboxDto NetworkWallbox { get; }

        public bool IsFromWbAssociation { get; private set; }

        public bool IsFromNetworkConfiguration { get; private set; }

        /// <summary>
        /// This variant leaves both flags at their default of false, so the result cannot be told
        /// apart by either origin flag.
        /// </summary>
        internal static PowerManagementDto Create(NetworkWallboxDto networkWallbox)
        {
            return new PowerManagementDto(networkWallbox);
        }

        internal static PowerManagementDto CreateFromWbAssociation(NetworkWallboxDto networkWallbox)
        {
            return new PowerManagementDto(networkWallbox)
            {
                IsFromWbAssociation = true,
                IsFromNetworkConfiguration = false
            };
        }

        internal static PowerManagementDto CreateFromNetworkConfiguration(NetworkWallboxDto networkWallbox)
        {
            return new PowerManagementDto(networkWallbox)
            {
                IsFromNetworkConfiguration = true,
                IsFromWbAssociation = false
            };
        }
    }
}
