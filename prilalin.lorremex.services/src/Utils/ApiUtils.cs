/*
 * Wraps HTTP calls to an API whose bodies use a ResponseContract envelope carrying data, a message
 * and error codes. Requests are serialized to camelCase JSON. Responses are read as text, parsed
 * into the envelope, and then checked against the status code, which is turned into one of several
 * typed exceptions. GetResponse returns the envelope's data after that check, while the extension
 * AssertResponseIsSuccess only performs the check.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using prilalin.lorremex.common.Constants;
using prilalin.lorremex.common.Exceptions;
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.Utils;

public static class ApiUtils
{
    /// <summary>
    /// Used by the generic parser; the non-generic parser and CreateRequest build identical options
    /// on each call.
    /// </summary>
    private static readonly JsonSerializerOptions
        _serializerOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

    public static async Task<T?> GetResponse<T>(HttpResponseMessage? httpResponseMessage)
    {
        var responseContract = await GetResponseContract<T>(httpResponseMessage!);
        // The check runs before Data is read, so a failing status throws with the envelope's first
        // error message rather than returning data.
        AssertResponseIsSuccess(responseContract, httpResponseMessage!.StatusCode);

        return responseContract!.Data;
    }

    private static async Task<ResponseContract<T>?> GetResponseContract<T>(
        HttpResponseMessage httpResponseMessage)
    {
        var body = await httpResponseMessage.Content.ReadAsStringAsync();
        
        try
        {
            var responseContract =
                JsonSerializer.Deserialize<ResponseContract<T>>(body, _serializerOptions);
            return responseContract;
        }
        catch
        {
            // An error body whose data cannot be read as T (e.g. "data": null for a bool) still
            // carries its message and codes.
            try
            {
                var errors = JsonSerializer.Deserialize<ResponseContract>(body, _serializerOptions);
                return errors is null ? null : new ResponseContract<T> { Message = errors.Message, Errors = errors.Errors };
            }
            catch
            {
                return null;
            }
        }
    }

    private static void AssertResponseIsSuccess(ResponseContract? response, HttpStatusCode httpStatusCode)
    {
        // Both are taken before the status test so that every throw below receives them. A missing
        // envelope or error list gives null for both. The Select is deferred, so codes are only
        // cast when the exception's consumer enumerates them.
        var message = response?.Errors?.FirstOrDefault()?.Message;
        var errors = response?.Errors?.Select(x => (ServiceResponseErrorStatus)x.Code);
        if (httpStatusCode == HttpStatusCode.OK ||
            httpStatusCode == HttpStatusCode.Created ||
            httpStatusCode == HttpStatusCode.Accepted)
            return;
        
        if (httpStatusCode == HttpStatusCode.InternalServerError)
            throw new InternalServerErrorException(message, errors);
        if (httpStatusCode == HttpStatusCode.Unauthorized)
            throw new UnauthorizedException(message, errors);
        if (httpStatusCode == HttpStatusCode.BadRequest)
            throw new BadRequestException(message, errors);
        if (httpStatusCode == HttpStatusCode.UnprocessableEntity)
            throw new UnprocessableEntityException(message, errors);
        if (httpStatusCode == HttpStatusCode.NotFound)
            throw new NotFoundException(message, errors);
        if (httpStatusCode == HttpStatusCode.NotImplemented)
            throw new ApiNotImplementedException(message, errors);
        if (httpStatusCode == HttpStatusCode.Forbidden)
            throw new ForbiddenException(message, errors);
        // Payment required returns without throwing; other unlisted error codes throw.
        if (httpStatusCode == HttpStatusCode.PaymentRequired)
            return;
        // These catch-all ranges apply after the explicit codes: 503 throws
        // InternalServerErrorException and 409 throws BadRequestException. Unmatched statuses
        // below 400, such as 204, return without throwing.
        if ((int)httpStatusCode >= 500)
            throw new InternalServerErrorException(message, errors);
        if ((int)httpStatusCode >= 400)
            throw new BadRequestException(message, errors);
    }
    
    public static StringContent CreateRequest<T>(T requestContract)
    {
        StringContent content =
            new StringContent(JsonSerializer.Serialize(requestContract, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }));
        
        // Replaces StringContent's default text/plain header; the new value carries no charset
        // parameter.
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        return content;
    }
    
    public static async Task AssertResponseIsSuccess(this HttpResponseMessage httpResponseMessage)
    {
        var responseContract = await GetResponseContract(httpResponseMessage);
        AssertResponseIsSuccess(responseContract, httpResponseMessage.StatusCode);
    }
    
    private static async Task<ResponseContract?> GetResponseContract(
        HttpResponseMessage httpResponseMessage
    )
    {
        var body = await httpResponseMessage!.Content.ReadAsStringAsync();

        JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        // Any unreadable body yields null, so the status check still runs, only with no message or
        // codes.
        try
        {
            var responseContract =
                JsonSerializer.Deserialize<ResponseContract>(body, options);
            return responseContract;
        }
        catch
        {
            return null;
        }
    }

    public static bool IsApiExceptionWithStatus(Exception e, ServiceResponseErrorStatus status)
    {
        // True only for an ApiException whose ErrorCodes contains the status; null ErrorCodes
        // makes the == true comparison false.
        return e is ApiException && ((ApiException) e).ErrorCodes?.Any(x => x.Equals(status)) == true;
    }
}
