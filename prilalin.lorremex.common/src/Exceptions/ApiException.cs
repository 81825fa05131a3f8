/*
 * Defines a base API exception that carries the service's error status codes alongside the
 * message, plus one subclass per failure kind, such as not found, unauthorized or internal server
 * error. The subclasses add no data or behaviour and only pass the message and codes to the base.
 * Callers can therefore catch by type and still read ErrorCodes from any of them.
 */
using prilalin.lorremex.common.Constants;
using System;
using System.Collections.Generic;

namespace prilalin.lorremex.common.Exceptions;

public class ApiException : Exception
{
    /// <summary>
    /// The sequence is stored as given and is not enumerated here. A null or deferred sequence
    /// passed by the caller stays null or deferred.
    /// </summary>
    public IEnumerable<ServiceResponseErrorStatus> ErrorCodes { get; set; }
    
    public ApiException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message)
        => ErrorCodes = errorCodes;
}

/// <summary>
/// Every subclass below has the same two-argument constructor, so swapping one for another at a
/// throw site needs no other change.
/// </summary>
public class NotFoundException : ApiException
{public NotFoundException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class InvalidDataException : ApiException
{ public InvalidDataException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class ApiNotImplementedException : ApiException
{ public ApiNotImplementedException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class UnauthorizedException : ApiException
{ public UnauthorizedException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class ForbiddenException : ApiException
{ public ForbiddenException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class BadRequestException : ApiException
{ public BadRequestException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class UnprocessableEntityException : ApiException
{ public UnprocessableEntityException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class DeviceIsInBucketNetworkException : ApiException
{ public DeviceIsInBucketNetworkException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }

public class InternalServerErrorException : ApiException
{ public InternalServerErrorException(string message, IEnumerable<ServiceResponseErrorStatus> errorCodes) : base(message, errorCodes) { } }
