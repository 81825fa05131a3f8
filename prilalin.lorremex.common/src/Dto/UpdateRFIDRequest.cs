/*
 * Plain data holder for three string values, one of them optional.
 */
namespace prilalin.lorremex.common.Requests
{
    public class UpdateRFIDRequest
    {
        public string Name { get; set; }
        /// <summary>
        /// The only property declared nullable.
        /// </summary>
        public string? AssociatedUser { get; set; }
        public string NetworkUid { get; set; }
    }
}
