/*
 * Observable network model holding identifiers, description, attributes and counters. It offers a
 * factory for an empty network, a deep copy, and a helper for the current time in the network's
 * configured zone. The deep copy calls the nested CreateDeepCopy methods, so edits to the clone's
 * attributes or counters leave the original untouched.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using prilalin.lorremex.common.Dtos.Types;

namespace prilalin.lorremex.common.Dtos;

public partial class NetworkDto : ObservableObject {
    [ObservableProperty] private string _id;
    [ObservableProperty] private string _uid;
    [ObservableProperty] private NetworkAttributeDto _networkAttributeDto;
    [ObservableProperty] private string _description;
    [ObservableProperty] private NetworkCountersDto _networkCountersDto;
    
    public static NetworkDto NewEmpty() {
        // Only Uid, a fresh random GUID, and the NoWallbox type are set, so Id, Description and
        // counters start null.
        return new NetworkDto {
            Uid = Guid.NewGuid().ToString(),
            NetworkAttributeDto = new NetworkAttributeDto {
                NetworkType = NetworkType.NoWallbox
            }
        };
    }
    
    public NetworkDto CreateDeepCopy()
    {
        var clone = (NetworkDto) MemberwiseClone();
        // There is no null check here, so NetworkAttributeDto must be set before copying; null
        // counters simply stay null.
        clone.NetworkAttributeDto = NetworkAttributeDto.CreateDeepCopy();
        if (NetworkCountersDto != null)
        {
            clone.NetworkCountersDto = NetworkCountersDto.CreateDeepCopy();
        }
        return clone;
    }

    public DateTime GetNetworkDate()
    {
        var dateTime = DateTime.UtcNow;

        try
        {
            // With no zone id, the current UTC time is returned unchanged.
            if (NetworkAttributeDto.TimeZone == null)
            {
                return dateTime;
            }

            // An unknown or invalid zone id is caught below and only logged, so the result falls
            // back to UTC.
            var networkTimeZone = TimeZoneInfo
                .FindSystemTimeZoneById(NetworkAttributeDto.TimeZone);
            dateTime = TimeZoneInfo
                .ConvertTimeFromUtc(dateTime, networkTimeZone);
        }
        catch (TimeZoneNotFoundException)
        {
            Console.WriteLine("Unable to find the {0} zone in the registry.", 
                NetworkAttributeDto.TimeZone);
        }
        catch (InvalidTimeZoneException)
        {
            Console.WriteLine("Registry data on the {0} zone has been corrupted.",
                NetworkAttributeDto.TimeZone);
        }

        return dateTime;
    }
}
