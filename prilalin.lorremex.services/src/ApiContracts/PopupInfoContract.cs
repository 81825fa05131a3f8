/*
 * Groups popup texts, one per culture, with the timing that governs when they are shown.
 */
namespace prilalin.lorremex.services.ApiContracts
{
    public class PopupInfoContract
    {
        #region Properties

        public PopupDetailContract[] Infos { get; set; }

        public PopupInfoTimingContract Timing { get; set; }

        #endregion
    }
}
