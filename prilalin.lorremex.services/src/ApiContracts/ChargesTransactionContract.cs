using prilalin.lorremex.common.Dtos;

namespace prilalin.lorremex.services.ApiContracts
{
    /// <summary>
    /// One charge session as listed in the charge history, with the charger, the user and the
    /// network involved.
    /// </summary>
    public class ChargesTransactionContract
    {
        #region Properties

        /// <summary>
        /// True if the charges transaction increments the energy of the user's wallboxes
        /// </summary>
        public bool UserOwnsWb { get; set; }

        /// <summary>
        /// Nome della Wallbox
        /// </summary>
        public string EvseName { get; set; }

        /// <summary>
        /// Matricola della Wallbox
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Identifica in modo univoco una singola sessione di ricarica
        /// </summary>
        public long SessionId { get; set; }

        /// <summary>
        /// Fine della sessione di ricarica
        /// </summary>
        public long? SessionEnd { get; set; }

        /// <summary>
        /// Energia totale erogata
        /// </summary>
        public int TotEnergy { get; set; }

        /// <summary>
        /// Potenza media erogata
        /// </summary>
        public int AveragePow { get; set; }

        /// <summary>
        /// Tempo di ricarica
        /// </summary>
        public TimeSpan ChargeTime { get; set; }

        /// <summary>
        /// Indica se l'utente che ha lanciato la ricarica è amministratore della wallbox
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Identificativo della Wallbox
        /// </summary>
        public string EvseId { get; set; }

        /// <summary>
        /// Nome dell'utente
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Indirizzo email dell'utente
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Id utente
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// AuthenticationStatus (Inizio o Fine ricarica)
        /// </summary>
        public AuthenticationStatus AuthenticationStatus { get; set; }

        /// <summary>
        /// Session type (Wallbox o Rfid)
        /// </summary>
        public SessionType SessionType { get; set; }

        /// <summary>
        /// Nome della rete
        /// </summary>
        public string NetworkName { get; set; }

        /// <summary>
        /// Seriale rfid del tag
        /// </summary>
        public string RfidSerialNumber { get; set; }

        /// <summary>
        /// Start session date
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End session date
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Tells the app whether to show the charger name in the info box.
        /// </summary>
        public bool EvseInfoBoxEvseNameVisible { get; set; }

        /// <summary>
        /// Time of the telemetry this entry was built from.
        /// </summary>
        public DateTime TelemetryDate { get; set; }

        /// <summary>
        /// Questo campo in centesimi mappa il costo della sessione per la legatura token.
        /// </summary>
        public long ComputedEnergyCostMulByThousand { get; set; }
        /// <summary>
        /// Present only for sessions linked to smart tariff data.
        /// </summary>
        public SmartTariffSessionContract SmartTariffSession { get; set; }

        #endregion
    }
}
