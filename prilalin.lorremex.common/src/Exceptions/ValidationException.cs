/*
 * Signals a validation failure and carries only the given message.
 */
using System;

namespace prilalin.lorremex.common.Exceptions;
public class ValidationException(string message) : Exception(message)
{}
