/*
 * Holds a transaction user's name and email with a selection flag, all as change-notifying
 * properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos;

public partial class SelectableTransactionUserDto : ObservableObject
{
    [ObservableProperty] private string _fullName;
    
    [ObservableProperty] private string _email;
    
    [ObservableProperty] private bool _isSelected;
}
