/*
 * Holds an in-slot flag, an optional schedule slot and a time zone string.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class EcoScheduleInfoDto
    {
        public bool IsInSlot { get; set; }
        public EcoScheduleDto? Schedule { get; set; }
        public string Timezone { get; set; }
    }
}
