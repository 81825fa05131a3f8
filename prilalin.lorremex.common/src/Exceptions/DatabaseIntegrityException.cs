/*
 * Signals a database integrity failure, thrown either bare or with a message.
 */
using System;

namespace prilalin.lorremex.common.Exceptions;

public class DatabaseIntegrityException : Exception
{
    public DatabaseIntegrityException() : base()
    {
    }

    public DatabaseIntegrityException(string message) : base(message)
    { }
}
