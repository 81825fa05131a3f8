/*
 * Signals an authentication failure, and the primary constructor passes the message straight to
 * Exception.
 */
using System;

namespace prilalin.lorremex.common.Exceptions;

public class AuthenticatonException(string message) : Exception(message);
