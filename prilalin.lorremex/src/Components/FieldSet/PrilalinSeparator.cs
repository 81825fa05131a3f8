using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// A thin light-gray horizontal line between sections.
/// </summary>
public class PrilalinSeparator : BoxView
{
	public PrilalinSeparator()
	{
		HeightRequest = 1;
		Color = Palette.PrilalinLightGray;
		HorizontalOptions = LayoutOptions.Fill;
	}
}
