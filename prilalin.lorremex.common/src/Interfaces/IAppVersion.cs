/*
 * Supplies the running app's version as a string from a method.
 */
namespace prilalin.lorremex.common.Interfaces;

public interface IAppVersion
{
    public string Version();
}
