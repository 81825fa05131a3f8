/*
 * Extends NetworkDto with observable counts of a network's chargers, users and RFIDs and whether
 * the user administers it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class UserNetworkWithStatsDto: NetworkDto
{
    [ObservableProperty]
    int _numEvsesInNetwork;
    [ObservableProperty]
    int _numUsersInNetwork;
    [ObservableProperty]
    int _numRfidsInNetwork;
    [ObservableProperty]
    bool _isAdmin;

}
