using prilalin.lorremex.Components;
using prilalin.lorremex.Converters;
using prilalin.lorremex.Models;
using prilalin.lorremex.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.User;

[XamlCompilation(XamlCompilationOptions.Compile)]

public partial class UserPage : BasePage
{		

	public UserPage(ILogger<UserPage> logger, IResourceFacade stringResourceFacade, UserViewModel viewModel) : base(logger, stringResourceFacade)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}

	/// <summary>
	/// Each template instance wraps one User view in a single-cell grid.
	/// </summary>
	private DataTemplate CreateUserDetailTemplate()
	{
		return new DataTemplate(() =>
		{
			var grid = new Grid
			{
				ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
				RowDefinitions = { new RowDefinition(GridLength.Star) }
			};

			var userView = new ContentViews.User();
			// The row's own binding context is replaced by the nearest ancestor whose context is a
			// UserViewModel, so the view binds to the page's view model rather than the item.
			userView.SetBinding(BindableObject.BindingContextProperty,
				new Binding(".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(UserViewModel))));
			// Opacity follows IsUserDetailSelected: full when true, the opacity50 resource when
			// false.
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

	/// <summary>
	/// Page resources take precedence over application resources; returns null when neither has the
	/// key or no application exists.
	/// </summary>
	private object LookupResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;
		return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
	}
}
