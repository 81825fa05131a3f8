/*
 * Holds a single FromNetwork flag, which is set through Create and can still be written
 * afterwards.
 */
using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.Dto
{
    internal class SupportPageDto
    {
        private SupportPageDto(bool fromNetwork)
        {
            FromNetwork = fromNetwork;
        }

        public bool FromNetwork { get; set; }

        internal static SupportPageDto Create(bool fromNetwork)
        {
            return new SupportPageDto(fromNetwork);
        }
    }
}
