/*
 * Links a user's id and email to their attributes.
 */
namespace prilalin.lorremex.common.Dtos;

public class UserDto
{
    public string Id {get;set;}
    public UserAttributeDto UserAttribute {get;set;}
    public string Email {get;set;}
}
