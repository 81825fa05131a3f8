/*
 * Describes a generic edit popup: its form item type, a title and the strings a picker offers.
 * Create only forwards to the private constructor, so all three values are stored as passed, nulls
 * included.
 */
using prilalin.lorremex.Components.Models;

namespace prilalin.lorremex.Dto;

public class GenericEditPopupDto
{
    public FormItemType Type { get; set; }
    public string PopupTitle { get; set; }
    public IEnumerable<string> PickerItemSource { get; set; }

    private GenericEditPopupDto(FormItemType type, string popupTitle, IEnumerable<string> pickerItemSource)
    {
        Type = type;
        PopupTitle = popupTitle;
        PickerItemSource = pickerItemSource;
    }

    public static GenericEditPopupDto Create(FormItemType type, string popupTitle, IEnumerable<string> pickerItemSource)
    {
        return new GenericEditPopupDto(type, popupTitle, pickerItemSource);
    }
}
