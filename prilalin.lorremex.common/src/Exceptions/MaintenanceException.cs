/*
 * Reports maintenance either from a message or by wrapping a cause and reusing its message.
 */
using System;

namespace prilalin.lorremex.common.Exceptions;
public class MaintenanceException : Exception
{
    public MaintenanceException(Exception e) : base(e.Message, e)
    { }

    public MaintenanceException(string message) : base(message)
    { }
}
