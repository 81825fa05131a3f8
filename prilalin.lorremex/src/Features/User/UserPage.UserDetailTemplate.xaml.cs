/*
 * Builds a data template whose content is a single-cell grid holding a User view, bound to the
 * nearest ancestor UserViewModel and dimmed or shown fully depending on whether the user detail is
 * selected.
 */
using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.User;

public partial class UserPage : BasePage
{		
	private DataTemplate CreateUserDetailTemplate()
	{
		// The factory runs per instantiation, so each use gets its own grid and view.
		return new DataTemplate(() =>
		{
			var grid = new Grid
			{
				ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
				RowDefinitions = { new RowDefinition(GridLength.Star) }
			};

			var userView = new ContentViews.User();
			// The binding context comes from the ancestor UserViewModel, not from the templated
			// item.
			userView.SetBinding(BindableObject.BindingContextProperty,
				new Binding(".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(UserViewModel))));
			// True maps to the "opacityFull" resource and false to "opacity50".
			userView.SetBinding(VisualElement.OpacityProperty,
				new Binding(nameof(UserViewModel.IsUserDetailSelected),
					converter: (IValueConverter)LookupResource("ConditionalConverter"),
					converterParameter: new ConditionalConverterParameter
					{
						TrueValue = LookupResource("opacityFull"),
						FalseValue = LookupResource("opacity50")
					}));

			grid.Children.Add(userView);
			return grid;
		});
	}
}
