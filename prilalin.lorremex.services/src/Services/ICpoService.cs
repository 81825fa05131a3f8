namespace prilalin.lorremex.services.Services;

using common.Dtos;

public interface ICpoService
{
    Task<List<CpoDto>> GetCpos(string deviceProfileName);
    /// <summary>
    /// Takes only the serial number, while the resource call takes a full request contract.
    /// </summary>
    Task AddEvseToCpo(string cpoName, string serialNumber);
}
