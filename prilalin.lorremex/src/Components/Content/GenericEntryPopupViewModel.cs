/*
 * Backs a popup that edits one value, either as typed text or as a choice from a list, and closes
 * the popup with that value as its result. OnNavigatedTo reads a GenericEditPopupDto to set the
 * form type, title and choices. FormItemType decides whether the form is an entry and which
 * keyboard it uses. Text or the selected item decides CanSave.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.Components.Models;
using prilalin.lorremex.Dto;

namespace prilalin.lorremex.Components.Content;

public partial class GenericEditPopupViewModel : BasePopupViewModel {
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEntryForm), nameof(EntryKeyboard), nameof(CanSave))]
    private FormItemType _formItemType;
    [ObservableProperty]
    private string _popupTitle;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private string _text;
    [ObservableProperty]
    private ObservableCollection<PickerItem> _pickerItemSource;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private PickerItem? _selectedPickerValue;

    public GenericEditPopupViewModel() : base(null) {
    }

    public bool IsEntryForm => FormItemType != FormItemType.Picker;

    /// <summary>
    /// For example, a picker with no selection yields null and whitespace text like "  " yields
    /// false.
    /// </summary>
    public bool CanSave => !string.IsNullOrWhiteSpace(IsEntryForm ? Text : SelectedPickerValue?.Value);

    public Keyboard EntryKeyboard => FormItemType switch {
        FormItemType.UrlEntry => Keyboard.Url,
        FormItemType.NumericEntry => Keyboard.Numeric,
        _ => Keyboard.Plain
    };

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task Save() {
        await InnerSaveCommand();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task BackAsync() {
        await NavigateBack();
    }

    public override Task OnNavigatedTo(object data) {
        var dto = (GenericEditPopupDto)data;
        FormItemType = dto.Type;
        PopupTitle = dto.PopupTitle;
        // Each string becomes a new PickerItem, replacing any earlier items.
        PickerItemSource = new ObservableCollection<PickerItem>(dto.PickerItemSource.Select(s => new PickerItem { Value = s }));
        return base.OnNavigatedTo(data);
    }

    partial void OnSelectedPickerValueChanged(PickerItem? value) {
        // Every flag is cleared first so only the newly chosen item stays marked.
        foreach (var item in PickerItemSource) {
            item.IsSelected = false;
        }
        if (value != null) {
            value.IsSelected = true;
        }
    }

    private async Task InnerSaveCommand() {
        // The popup result is Text for entry forms and the selected item's Value for pickers.
        await Popup!.CloseAsync(IsEntryForm ? Text : SelectedPickerValue!.Value);
    }
}

public partial class PickerItem : ObservableObject {
    [ObservableProperty]
    private string _value;

    [ObservableProperty]
    public bool _isSelected;
}
