/*
 * Carries a new recharge modality and whether to send an RPC to the EVSE.
 */
namespace prilalin.lorremex.services.ApiContracts.Request;

public class UpdateEvseRechargeModalityContract
{
	/// <summary>
	/// Members start at 1, so an unset NewRechargeModality holds 0, which matches no named member.
	/// </summary>
	public enum EvseRechargeModality
	{
		Standard = 1,
		SelfConsumption = 2,
		Scheduling = 3
	}

	public EvseRechargeModality NewRechargeModality { get; set; }

	public bool SendRpcToEvse { get; set; }
}
