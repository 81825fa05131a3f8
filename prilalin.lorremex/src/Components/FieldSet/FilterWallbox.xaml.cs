/*
 * Code-behind for a filter control that holds its state in bindable properties: two flags, a list
 * of selectable wallbox entries, and commands for selecting one entry or all of them. Bindings
 * read and write these values through GetValue and SetValue.
 */
namespace prilalin.lorremex.Components.FieldSet;

using System.Collections.Generic;
using System.Windows.Input;
using common.Dtos;

public partial class FilterWallbox
{
  /// <summary>
  /// No default value is passed, so the property starts as false until something sets it.
  /// </summary>
  public static readonly BindableProperty IsSelectAllProperty = BindableProperty.Create(
      nameof(IsSelectAll),
      typeof(bool),
      typeof(FilterWallbox));

  public bool IsSelectAll
  {
    get => (bool) GetValue(IsSelectAllProperty);
    set => SetValue(IsSelectAllProperty, value);
  }

  public static readonly BindableProperty HaveValuesProperty = BindableProperty.Create(
      nameof(HaveValues),
      typeof(bool),
      typeof(FilterWallbox));

  public bool HaveValues
  {
    get => (bool) GetValue(HaveValuesProperty);
    set => SetValue(HaveValuesProperty, value);
  }

  /// <summary>
  /// TwoWay mode means a command assigned on the control is also written back to the bound source.
  /// </summary>
  public static readonly BindableProperty SelectAllCommandProperty = BindableProperty.Create(
      nameof(SelectAllCommand),
      typeof(ICommand),
      typeof(FilterWallbox),
      defaultBindingMode: BindingMode.TwoWay);

  public ICommand SelectAllCommand
  {
    get => (ICommand) GetValue(SelectAllCommandProperty);
    set => SetValue(SelectAllCommandProperty, value);
  }

  /// <summary>
  /// With no default given, the getter returns null until a list is bound or assigned.
  /// </summary>
  public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(
      nameof(ItemSource),
      typeof(IList<SelectableWallboxDto>),
      typeof(FilterWallbox));

  public IList<SelectableWallboxDto> ItemSource
  {
    get => (IList<SelectableWallboxDto>) GetValue(ItemSourceProperty);
    set => SetValue(ItemSourceProperty, value);
  }

  public static readonly BindableProperty SelectCommandProperty = BindableProperty.Create(
      nameof(SelectCommand),
      typeof(ICommand),
      typeof(FilterWallbox),
      defaultBindingMode: BindingMode.TwoWay);

  public ICommand SelectCommand
  {
    get => (ICommand) GetValue(SelectCommandProperty);
    set => SetValue(SelectCommandProperty, value);
  }

  /// <summary>
  /// InitializeComponent loads the XAML half of this partial class, so it runs first.
  /// </summary>
  public FilterWallbox()
  {
    this.InitializeComponent();
  }
}
