namespace prilalin.lorremex.services.ApiContracts
{
    /// <summary>
    /// One weekly eco time slot, read in the network timezone.
    /// </summary>
    public class EcoScheduleContract
    {
        /// <summary>
        /// Info about day of the week when it happens
        /// </summary>
        public DayOfWeek Day { get; set; }

        /// <summary>
        /// Info about start time
        /// </summary>
        public TimeSpan Start { get; set; }

        /// <summary>
        /// Info about end time
        /// </summary>
        public TimeSpan End { get; set; }
    }
}
