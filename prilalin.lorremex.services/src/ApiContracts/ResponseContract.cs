/*
 * Models an API response as a message and an error list, with a generic subclass adding a typed
 * Data payload.
 */
using prilalin.lorremex.services.ApiContracts;

namespace prilalin.lorremex.services.ApiContracts;

public class ResponseContract<T> : ResponseContract
{
	public T Data { get; set; }
}

public class ResponseContract
{
	public string Message { get; set; }
	public ResponseErrorContract[] Errors { get; set; }

	/// <summary>
	/// Formats each error as "Code: Message" and joins them with a bare comma, e.g. 400 "Bad" and
	/// 404 "Missing" give "400: Bad,404: Missing"; an empty array gives an empty string, and a null
	/// Errors makes Select throw.
	/// </summary>
	public string GetErrors()
	{
		var errors = Errors.Select(s => $"{s.Code}: {s.Message}");
		return string.Join(",", errors);
	}
}

public class ResponseErrorContract
{
	public int Code { get; set; }
	public string Message { get; set; }
}
