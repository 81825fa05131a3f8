namespace prilalin.lorremex.Fonts;

/// <summary>
/// Path data (24 × 24 box) of the icons the schedule popup draws as Path shapes; XAML reads them
/// with {x:Static fonts:IconData.Clock} and each Path turns the text into its own geometry.
/// </summary>
public static class IconData
{
    /// <summary>A clock face with its hands at ten past three.</summary>
    public const string Clock = "M12,2A10,10 0 1,0 22,12A10,10 0 0,0 12,2M12,4A8,8 0 1,1 4,12A8,8 0 0,1 12,4M11,7V13L16,16L17,14.5L13,12V7Z";

    /// <summary>A time range: a bar between two end marks.</summary>
    public const string RangeHour = "M2,6H4V18H2ZM20,6H22V18H20ZM6,11H18V13H6Z";

    /// <summary>A plus sign in a circle, to add a time range.</summary>
    public const string AddHour = "M12,2A10,10 0 1,0 22,12A10,10 0 0,0 12,2M12,4A8,8 0 1,1 4,12A8,8 0 0,1 12,4M11,7H13V11H17V13H13V17H11V13H7V11H11Z";
}
