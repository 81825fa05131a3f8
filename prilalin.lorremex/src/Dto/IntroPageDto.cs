/*
 * Passes the login flag to the intro page; IsLogin is nullable, but Create always sets it.
 */
namespace prilalin.lorremex.Dto;

internal class IntroPageDto
{
    private IntroPageDto(bool isLogin)
    {
        IsLogin = isLogin;
    }

    public bool? IsLogin { get; set; }

    public static IntroPageDto Create(bool isLogin)
    {
        return new IntroPageDto(isLogin);
    }
}
