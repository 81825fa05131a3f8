/*
 * Carries one serial number string built through Create. The value is stored unchecked, so null or
 * empty passes through, and it stays settable.
 */
namespace prilalin.lorremex.Dto
{
    internal class SetServerLinkPopupDto
    {
        public string SerialNumber {  get; set; }

        private SetServerLinkPopupDto(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public static SetServerLinkPopupDto Create(string serialNumber)
        {
            return new SetServerLinkPopupDto(serialNumber);
        }
    }
}
