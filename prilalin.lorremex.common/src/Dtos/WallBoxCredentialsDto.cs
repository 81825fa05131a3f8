/*
 * Carries one settable credentials identifier string; the empty constructor leaves it null.
 */
namespace prilalin.lorremex.common.Dtos;

public class WallBoxCredentialsDto
{
    public WallBoxCredentialsDto()
    {
    }

    public string CredentialsId { get; set; }
}
