/*
 * Wraps a ChargesTransactionDto with a selection flag, and both generated properties raise change
 * notifications for bound views.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace prilalin.lorremex.common.Dtos
{
    public partial class SelectableChargesTransactionDto : ObservableObject
    {
        [ObservableProperty]
        private ChargesTransactionDto _transaction;
        
        [ObservableProperty]
        private bool _isSelected;
    }
}
