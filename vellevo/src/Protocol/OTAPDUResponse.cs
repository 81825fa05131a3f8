/*
 * Reply giving the maximum PDU length reported for OTA transfers.
 */
namespace vellevo.Protocol
{
    public class OTAPDUResponse
    {
        public int MaxPDULength { get; set; }
    }
}
