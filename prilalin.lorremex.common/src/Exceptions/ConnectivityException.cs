/*
 * Signals a connectivity failure without a message; MissingCacheException derives from it.
 */
using System;

namespace prilalin.lorremex.common.Exceptions;

public class ConnectivityException : Exception
{
    public ConnectivityException() : base()
    {
    }
}
