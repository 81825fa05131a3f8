/*
 * Requests a change of a charger's recharge modality, with a flag telling whether the change
 * should also be sent to the charger as an RPC.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class UpdateEvseRechargeModalityDto
    {
        /// <summary>
        /// Numbering starts at 1, so default(EvseRechargeModality) is 0 and matches no named
        /// member.
        /// </summary>
        public enum EvseRechargeModality
        {
            Standard = 1,
            SelfConsumption = 2,
            Scheduling = 3,
            // Names the app's pages use for the members above.
            Solar = Standard,
            Eco = Scheduling,
            ScheduledCharging = Scheduling,
        }

        public EvseRechargeModality NewRechargeModality { get; set; }
        public bool SendRpcToEvse { get; set; }

        public UpdateEvseRechargeModalityDto(EvseRechargeModality newRechargeModality, bool sendRpcToEvse)
        {
            NewRechargeModality = newRechargeModality;
            SendRpcToEvse = sendRpcToEvse;
        }
    }
}
