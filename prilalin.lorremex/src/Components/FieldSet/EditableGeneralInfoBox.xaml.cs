/*
 * Opens a generic edit popup when the control is tapped, configured by this control's item type,
 * title and picker options, and writes the popup's result back as the control's data text.
 */
using System.Collections;
using System.ComponentModel;
using prilalin.lorremex.Components.Models;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Helpers;

namespace prilalin.lorremex.Components.FieldSet;

public partial class EditableGeneralInfoBox 
{
    [TypeConverter(typeof(FormItemTypeTypeConverter))] 
    public FormItemType FormItemType
    {
        get => (FormItemType)GetValue(FormItemTypeProperty);
        set => SetValue(FormItemTypeProperty, value);
    }
    
    /// <summary>
    /// Defaults to PlainEntry, so a control whose type is never set edits as a plain entry.
    /// </summary>
    public static readonly BindableProperty FormItemTypeProperty =
        BindableProperty.Create(nameof(FormItemType), typeof(FormItemType), typeof(EditableGeneralInfoBox),
            FormItemType.PlainEntry, BindingMode.OneWay);
    
    public IEnumerable<string> PickerItemSource
    {
        get => (IEnumerable<string>)GetValue(PickerItemSourceProperty);
        set => SetValue(PickerItemSourceProperty, value);
    }
    
    /// <summary>
    /// Defaults to an empty sequence, so an unbound control passes an empty list to the popup
    /// instead of null.
    /// </summary>
    public static readonly BindableProperty PickerItemSourceProperty =
        BindableProperty.Create(nameof(PickerItemSource), typeof(IEnumerable<string>), typeof(EditableGeneralInfoBox),
            Enumerable.Empty<string>(), BindingMode.TwoWay);
    
	public EditableGeneralInfoBox()
	{
		InitializeComponent();
	}
    
    private async void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        // The current page's binding context must be a BaseViewModel, otherwise this cast throws.
        var result = await PushHelper.ShowGenericEditPopup(
            (BaseViewModel)Shell.Current.CurrentPage.BindingContext,
            GenericEditPopupDto.Create(FormItemType, LabelTitle, PickerItemSource)
        );

        // A null result leaves the existing LabelData untouched.
        if (result is null) return;
        
        LabelData = result.ToString();
    }
}
