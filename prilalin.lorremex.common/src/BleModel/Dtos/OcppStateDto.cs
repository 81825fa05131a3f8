/*
 * Carries one OCPP connection state as a settable property.
 */
namespace prilalin.lorremex.common.BleModel.Dtos
{
    public class OcppStateDto
    {
        public OCPPStates OcppState { get; set; }
    }
}
