/*
 * Code-behind for a XAML content view whose constructor only builds its markup-defined layout.
 */
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Components.Buttons;
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Features.User;
using prilalin.lorremex.Localizations;

namespace prilalin.lorremex.Features.User.ContentViews;

public partial class User : ContentView
{
    public User()
    {
        // Builds the elements declared in the paired XAML; named elements stay null until this
        // runs.
        InitializeComponent();
    }
}
