/*
 * Bundles the user, charge session, wallbox and socket describing one session into a single object
 * whose get-only properties are set once in the constructor; Create is an internal factory that
 * forwards its arguments unchanged.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    public class SessionDetailsDto
    {
        public UserDto UserDto { get; }
        public ChargeSessionDto ChargeSessionDto { get; }
        public IWallboxDto WallboxDto { get; }
        public prilalin.lorremex.common.Dtos.Sockets CurrentSocket { get; }

        public SessionDetailsDto(UserDto userDto, ChargeSessionDto chargeSessionDto, IWallboxDto wallbox, prilalin.lorremex.common.Dtos.Sockets socket)
        {
            UserDto = userDto;
            ChargeSessionDto = chargeSessionDto;
            WallboxDto = wallbox;
            CurrentSocket = socket;
        }
        internal static SessionDetailsDto Create(UserDto userDto, ChargeSessionDto chargeSessionDto, IWallboxDto wallbox, prilalin.lorremex.common.Dtos.Sockets socket)
        {
            return new SessionDetailsDto(userDto, chargeSessionDto, wallbox, socket);
        }
    }
}
