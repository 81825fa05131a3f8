/*
 * Pairs a NetworkDto with a selection flag. Unlike the observable selectable types, setting
 * IsSelected raises no change notification.
 */
namespace prilalin.lorremex.common.Dtos
{
    public class SelectableNetworkDto
    {
        private bool _isSelected;

        public NetworkDto Network { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
            }
        }
    }
}
