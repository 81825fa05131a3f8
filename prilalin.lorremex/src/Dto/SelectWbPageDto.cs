/*
 * Holds selectable wallboxes and a network and is built through Create, whose argument order
 * matches the constructor. Both properties are publicly settable, so either can be swapped after
 * creation.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class SelectWbPageDto
    {
        private SelectWbPageDto(IEnumerable<SelectableWallboxDto> selectedWallboxes, NetworkDto networkDto)
        {
            SelectedWallboxes = selectedWallboxes;
            NetworkDto = networkDto;
        }

        public IEnumerable<SelectableWallboxDto> SelectedWallboxes { get; set; }

        public NetworkDto NetworkDto { get; set; }

        internal static SelectWbPageDto Create(IEnumerable<SelectableWallboxDto> selectedWallboxes, NetworkDto networkDto)
        {
            return new SelectWbPageDto(selectedWallboxes, networkDto);
        }
    }
}
