/*
 * Extends the DevExpress TabView so that a bindable command runs with the new SelectedItemIndex
 * whenever that property changes.
 */
using System;
using System.Runtime.CompilerServices;
using DevExpress.Maui.Controls;

namespace prilalin.lorremex.Components.Content;

using System.Windows.Input;


internal class CustomTabView : TabView
{
    /// <summary>
    /// One-way bindable command property that defaults to null; while it is null, index changes
    /// trigger nothing.
    /// </summary>
    public static readonly BindableProperty SelectedIndexChangedProperty =
           BindableProperty.Create("SelectedIndexChanged", typeof(ICommand), typeof(CustomTabView), default(ICommand), BindingMode.OneWay, null, null, null, null, null);

    public ICommand SelectedIndexChanged
    {
        get
        {
            return GetValue(SelectedIndexChangedProperty) as ICommand;
        }
        set
        {
            SetValue(SelectedIndexChangedProperty, value);
        }
    }

    /// <summary>
    /// Change notifications arrive here by name, and the command runs before the base handler.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        if (propertyName.Equals("SelectedItemIndex"))
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged.Execute(SelectedItemIndex);
            }
        }
        base.OnPropertyChanged(propertyName);
    }
}
