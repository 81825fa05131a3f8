/*
 * Catching ConnectivityException also catches this missing-cache failure, since it derives from
 * it.
 */
namespace prilalin.lorremex.common.Exceptions;
public class MissingCacheException : ConnectivityException
{
    public MissingCacheException() : base()
    {
    }
}
