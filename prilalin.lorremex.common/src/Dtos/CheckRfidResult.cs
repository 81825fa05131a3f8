/*
 * Carries the outcome of an RFID check as a result code plus an optional RfidDto. The constructor
 * is private, so instances come only from the static factories, and the duplicate and
 * compatibility results carry no Rfid.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class CheckRfidResult
    {
        public RfidDto? Rfid { get; }

        public RfidResultCode ResultCode { get; }

        private CheckRfidResult(RfidDto? rfid, RfidResultCode resultCode)
        {
            Rfid = rfid;
            ResultCode = resultCode;
        }
       
        public static CheckRfidResult DuplicatedResult()
        {
            return new CheckRfidResult(rfid:null,RfidResultCode.DuplicateError);
        }

        public static CheckRfidResult NewRfidResult(string serialNumber)
        {
            // Builds a new RfidDto with only the given serial number set.
            return new CheckRfidResult(new RfidDto {SerialNumber = serialNumber},RfidResultCode.NewRfid);
        }

        public static CheckRfidResult OkRegisteredResult(RfidDto rfid)
        {
            return new CheckRfidResult(rfid, RfidResultCode.IsRegistered);
        }

        public static CheckRfidResult KoCompatibilityResult()
        {
            return new CheckRfidResult(null, RfidResultCode.CompatibilityError);
        }
    }
}
