/*
 * Builds a wallbox card out of bindable properties only; it computes nothing from the wallbox
 * itself. The header shows the picture, the name and the operating mode, the last as text from
 * OperatingModeToDescriptionConverter, plus three icons, each visible only while its bool property
 * is true. Below the header, two WallboxStatusInfoView children split the width equally. Each
 * takes the shared IsActive and its own side's EvseStateVerbose and ChargeSession, and each shows
 * only while its HasStatusInfo flag is set. A tap anywhere on the card runs OpenCommand with
 * OpenCommandParameter.
 */
using System.Windows.Input;
using prilalin.lorremex.common.BleModel;
using prilalin.lorremex.common.BleModel.Dtos;
using prilalin.lorremex.common.Dtos;
using prilalin.lorremex.Resources.Styles;

namespace prilalin.lorremex.Components.FieldSet;

/// <summary>
/// The card of one wallbox in the favourites and network lists: its picture, name and operating
/// mode, marks for favourite, master/slave and a pending update, and below them one
/// WallboxStatusInfoView per socket (the right one only on two-socket models). A tap runs
/// OpenCommand with OpenCommandParameter.
/// </summary>
public class WallboxView : ContentView
{
	public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(WallboxView));
	public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(WallboxView));
	/// <summary>
	/// Until it is bound, the product family reads Unknown.
	/// </summary>
	public static readonly BindableProperty ProductFamilyProperty = BindableProperty.Create(nameof(ProductFamily), typeof(ProductFamilies), typeof(WallboxView), ProductFamilies.Unknown);
	/// <summary>
	/// The mode text shows StandaloneStaticMode until OperationMode is bound, so an unbound card
	/// still has a mode line.
	/// </summary>
	public static readonly BindableProperty OperationModeProperty = BindableProperty.Create(nameof(OperationMode), typeof(EVSEOperationgMode), typeof(WallboxView), EVSEOperationgMode.StandaloneStaticMode);
	public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(WallboxView), false);
	public static readonly BindableProperty IsFavoriteProperty = BindableProperty.Create(nameof(IsFavorite), typeof(bool), typeof(WallboxView), false);
	public static readonly BindableProperty IsMasterSlaveProperty = BindableProperty.Create(nameof(IsMasterSlave), typeof(bool), typeof(WallboxView), false);
	public static readonly BindableProperty HasPendingUpdateProperty = BindableProperty.Create(nameof(HasPendingUpdate), typeof(bool), typeof(WallboxView), false);
	/// <summary>
	/// Both socket flags default to false, so both status views stay hidden until a caller turns
	/// them on.
	/// </summary>
	public static readonly BindableProperty HasStatusInfoLeftProperty = BindableProperty.Create(nameof(HasStatusInfoLeft), typeof(bool), typeof(WallboxView), false);
	public static readonly BindableProperty HasStatusInfoRightProperty = BindableProperty.Create(nameof(HasStatusInfoRight), typeof(bool), typeof(WallboxView), false);
	/// <summary>
	/// The Left and Right properties of each pair feed only the matching status view below; this
	/// view itself never reads them.
	/// </summary>
	public static readonly BindableProperty EvseStateVerboseLeftProperty = BindableProperty.Create(nameof(EvseStateVerboseLeft), typeof(EvseStateVerboseDto), typeof(WallboxView));
	public static readonly BindableProperty EvseStateVerboseRightProperty = BindableProperty.Create(nameof(EvseStateVerboseRight), typeof(EvseStateVerboseDto), typeof(WallboxView));
	public static readonly BindableProperty ChargeSessionLeftProperty = BindableProperty.Create(nameof(ChargeSessionLeft), typeof(ChargeSessionDto), typeof(WallboxView));
	public static readonly BindableProperty ChargeSessionRightProperty = BindableProperty.Create(nameof(ChargeSessionRight), typeof(ChargeSessionDto), typeof(WallboxView));
	public static readonly BindableProperty OpenCommandProperty = BindableProperty.Create(nameof(OpenCommand), typeof(ICommand), typeof(WallboxView));
	/// <summary>
	/// This value is handed to OpenCommand on a tap. It lets a single command in a list tell which
	/// wallbox was opened.
	/// </summary>
	public static readonly BindableProperty OpenCommandParameterProperty = BindableProperty.Create(nameof(OpenCommandParameter), typeof(object), typeof(WallboxView));

	public string Name
	{
		get => (string)GetValue(NameProperty);
		set => SetValue(NameProperty, value);
	}

	/// <summary>
	/// File name of the wallbox picture, as ProductToImageSourceConverter gives it.
	/// </summary>
	public string Image
	{
		get => (string)GetValue(ImageProperty);
		set => SetValue(ImageProperty, value);
	}

	public ProductFamilies ProductFamily
	{
		get => (ProductFamilies)GetValue(ProductFamilyProperty);
		set => SetValue(ProductFamilyProperty, value);
	}

	public EVSEOperationgMode OperationMode
	{
		get => (EVSEOperationgMode)GetValue(OperationModeProperty);
		set => SetValue(OperationModeProperty, value);
	}

	public bool IsActive
	{
		get => (bool)GetValue(IsActiveProperty);
		set => SetValue(IsActiveProperty, value);
	}

	public bool IsFavorite
	{
		get => (bool)GetValue(IsFavoriteProperty);
		set => SetValue(IsFavoriteProperty, value);
	}

	public bool IsMasterSlave
	{
		get => (bool)GetValue(IsMasterSlaveProperty);
		set => SetValue(IsMasterSlaveProperty, value);
	}

	public bool HasPendingUpdate
	{
		get => (bool)GetValue(HasPendingUpdateProperty);
		set => SetValue(HasPendingUpdateProperty, value);
	}

	public bool HasStatusInfoLeft
	{
		get => (bool)GetValue(HasStatusInfoLeftProperty);
		set => SetValue(HasStatusInfoLeftProperty, value);
	}

	public bool HasStatusInfoRight
	{
		get => (bool)GetValue(HasStatusInfoRightProperty);
		set => SetValue(HasStatusInfoRightProperty, value);
	}

	public EvseStateVerboseDto EvseStateVerboseLeft
	{
		get => (EvseStateVerboseDto)GetValue(EvseStateVerboseLeftProperty);
		set => SetValue(EvseStateVerboseLeftProperty, value);
	}

	public EvseStateVerboseDto EvseStateVerboseRight
	{
		get => (EvseStateVerboseDto)GetValue(EvseStateVerboseRightProperty);
		set => SetValue(EvseStateVerboseRightProperty, value);
	}

	public ChargeSessionDto ChargeSessionLeft
	{
		get => (ChargeSessionDto)GetValue(ChargeSessionLeftProperty);
		set => SetValue(ChargeSessionLeftProperty, value);
	}

	public ChargeSessionDto ChargeSessionRight
	{
		get => (ChargeSessionDto)GetValue(ChargeSessionRightProperty);
		set => SetValue(ChargeSessionRightProperty, value);
	}

	public ICommand OpenCommand
	{
		get => (ICommand)GetValue(OpenCommandProperty);
		set => SetValue(OpenCommandProperty, value);
	}

	public object OpenCommandParameter
	{
		get => GetValue(OpenCommandParameterProperty);
		set => SetValue(OpenCommandParameterProperty, value);
	}

	public WallboxView()
	{
		var picture = new Microsoft.Maui.Controls.Image { HeightRequest = 60, WidthRequest = 60, Aspect = Aspect.AspectFit };
		picture.SetBinding(Microsoft.Maui.Controls.Image.SourceProperty, new Binding(nameof(Image), source: this));

		var name = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Palette.PrilalinBlack, LineBreakMode = LineBreakMode.TailTruncation };
		name.SetBinding(Label.TextProperty, new Binding(nameof(Name), source: this));

		var mode = new Label { FontSize = 14, TextColor = Palette.PrilalinGray };
		// The mode label runs the enum through OperatingModeToDescriptionConverter, so changing
		// OperationMode also changes this text.
		mode.SetBinding(Label.TextProperty, new Binding(nameof(OperationMode), source: this, converter: new Converters.OperatingModeToDescriptionConverter()));

		// The marks appear left to right as update, power sharing and favourite. A hidden mark
		// takes no room in the stack, so the visible ones close up to the right.
		var marks = new HorizontalStackLayout
		{
			Spacing = 6,
			Children =
			{
				Mark("ico_update_notification.png", nameof(HasPendingUpdate)),
				Mark("ico_power_sharing.png", nameof(IsMasterSlave)),
				Mark("ico_favorite_filled", nameof(IsFavorite)),
			},
		};

		// The picture and the marks take only the width they need. The middle star column gets the
		// rest, so a long name is cut off by its tail truncation instead of pushing the marks off
		// the card.
		var header = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
			ColumnSpacing = 10,
		};
		header.Add(picture, 0);
		header.Add(new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Children = { name, mode } }, 1);
		header.Add(marks, 2);

		// Both status views bind IsActive to the same card-level value. Only the state, the
		// session and the visibility differ per side.
		var left = new WallboxStatusInfoView { IsPositionRight = true };
		left.SetBinding(WallboxStatusInfoView.IsActiveProperty, new Binding(nameof(IsActive), source: this));
		left.SetBinding(WallboxStatusInfoView.EvseStateVerboseProperty, new Binding(nameof(EvseStateVerboseLeft), source: this));
		left.SetBinding(WallboxStatusInfoView.ChargeSessionProperty, new Binding(nameof(ChargeSessionLeft), source: this));
		left.SetBinding(IsVisibleProperty, new Binding(nameof(HasStatusInfoLeft), source: this));

		var right = new WallboxStatusInfoView { IsPositionRight = false };
		right.SetBinding(WallboxStatusInfoView.IsActiveProperty, new Binding(nameof(IsActive), source: this));
		right.SetBinding(WallboxStatusInfoView.EvseStateVerboseProperty, new Binding(nameof(EvseStateVerboseRight), source: this));
		right.SetBinding(WallboxStatusInfoView.ChargeSessionProperty, new Binding(nameof(ChargeSessionRight), source: this));
		right.SetBinding(IsVisibleProperty, new Binding(nameof(HasStatusInfoRight), source: this));

		// The two star columns split the width in half whether or not each view is visible. With
		// only the left socket shown, it still fills only the left half.
		var states = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 10,
		};
		states.Add(left, 0);
		states.Add(right, 1);

		var tap = new TapGestureRecognizer();
		tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(OpenCommand), source: this));
		// The parameter is bound separately, so the command and its parameter can each change
		// without rebuilding the recognizer.
		tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(OpenCommandParameter), source: this));

		var card = new Border
		{
			BackgroundColor = Palette.PrilalinWhite,
			Stroke = Palette.PrilalinLightGray,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 12 },
			Padding = new Thickness(15),
			Margin = new Thickness(0, 5),
			Content = new VerticalStackLayout { Spacing = 12, Children = { header, states } },
		};
		// The recognizer sits on the outer border, so a tap on the picture, the text or a status
		// view opens the wallbox.
		card.GestureRecognizers.Add(tap);
		Content = card;
	}

	/// <summary>
	/// A small icon shown while the bool property of the given name is true.
	/// </summary>
	private Microsoft.Maui.Controls.Image Mark(string source, string property)
	{
		var mark = new Microsoft.Maui.Controls.Image { Source = source, HeightRequest = 20, WidthRequest = 20 };
		mark.SetBinding(IsVisibleProperty, new Binding(property, source: this));
		return mark;
	}
}
