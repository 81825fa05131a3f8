/*
 * Base MAUI page that sends the hardware back button to its view model and reports whether a
 * visible title-view layout is set; both paths cast BindingContext, which must hold a matching
 * view model.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;

namespace prilalin.lorremex.Components;

public partial class BasePage : ContentPage
{
	public BasePage()
	{
		InitializeComponent();
	}
    /// <summary>
    /// Returning true consumes every press, so the platform never pops the page; back navigation
    /// runs only when the view model is not busy.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        var vm = (IPrilalinViewModel)BindingContext;
        if (!vm.IsBusy())
        {
            vm.NavigateBack();
        }
        return true;
    }


    public static readonly BindableProperty ExtendedTitleViewProperty = BindableProperty.Create(nameof(ExtendedTitleView),
        typeof(Layout), typeof(BasePage), null, BindingMode.OneWay, propertyChanged: ExtendedTitleViewPropertyChanged);

    public Layout ExtendedTitleView
    {
        get => (Layout)GetValue(ExtendedTitleViewProperty);
        set => SetValue(ExtendedTitleViewProperty, value);
    }

    /// <summary>
    /// The flag is computed only when the property is assigned, so later IsVisible changes on the
    /// same layout do not update it.
    /// </summary>
    private static void ExtendedTitleViewPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        ((BaseViewModel)((BasePage)bindable).BindingContext).HasTitleView = newvalue != null && 
                                                newvalue is Layout l && l.IsVisible;
    }
}
