namespace prilalin.lorremex.services.ApiContracts
{
    /// <summary>
    /// One localized version of a popup's text and image.
    /// </summary>
    public class PopupDetailContract
    {
        #region Properties

        /// <summary>
        /// La cultura
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Titolo del messaggio.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Messaggio di dettaglio.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Immagine (data URL)
        /// </summary>
        public string Image { get; set; }

        #endregion
    }
}
