namespace prilalin.lorremex.services.ApiContracts
{
    /// <summary>
    /// Display window and repeat rule for a popup.
    /// </summary>
    public class PopupInfoTimingContract
    {
        #region Properties

        /// <summary>
        /// Inizio periodo di visualizzazione.
        /// </summary>
        public long ValidFromTimestamp { get; set; }

        /// <summary>
        /// Fine periodo di visualizzazione.
        /// </summary>
        public long ValidToTimestamp { get; set; }

        /// <summary>
        /// Se le informazioni devono essere visualizzate più volte.
        /// </summary>
        public bool Recurrent { get; set; }

        /// <summary>
        /// ID delle info
        /// </summary>
        public string Key { get; set; }

        #endregion
    }
}
