/*
 * Carries a single credentials id.
 */
namespace prilalin.lorremex.services.ApiContracts;

public class WallBoxCredentialsContract
{
	public string CredentialsId { get; set; }
}
