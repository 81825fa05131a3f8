// Stand-in for DevExpress.Maui.Charts.SeriesDataAdapter and ValueDataMember (not served here): reads each item
// of DataSource into a point, its argument from ArgumentDataMember and its value from the ValueDataMember
// of type Value.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Charts;

/// <summary>
/// Only Value is defined here, whereas the DevExpress enum also has members such as Weight for
/// bubble series and High, Low, Open and Close for financial series, so XAML that sets one of those
/// types cannot be parsed against this stub.
/// </summary>
public enum DataMemberType
{
    Value
}

public class ValueDataMember : BindableObject
{
    public static readonly BindableProperty MemberProperty =
        BindableProperty.Create(nameof(Member), typeof(string), typeof(ValueDataMember));

    public static readonly BindableProperty TypeProperty =
        BindableProperty.Create(nameof(Type), typeof(DataMemberType), typeof(ValueDataMember), DataMemberType.Value);

    public string Member
    {
        get => (string)GetValue(MemberProperty);
        set => SetValue(MemberProperty, value);
    }

    public DataMemberType Type
    {
        get => (DataMemberType)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }
}

[ContentProperty(nameof(ValueDataMembers))]
public class SeriesDataAdapter : ChartElement
{
    public static readonly BindableProperty DataSourceProperty =
        BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SeriesDataAdapter));

    public static readonly BindableProperty ArgumentDataMemberProperty =
        BindableProperty.Create(nameof(ArgumentDataMember), typeof(string), typeof(SeriesDataAdapter));

    public SeriesDataAdapter()
    {
        var members = new ObservableCollection<ValueDataMember>();
        members.CollectionChanged += (_, e) =>
        {
            foreach (var added in e.NewItems?.OfType<ValueDataMember>() ?? [])
            {
                AddPart(added);
            }
        };
        ValueDataMembers = members;
    }

    public IEnumerable DataSource
    {
        get => (IEnumerable)GetValue(DataSourceProperty);
        set => SetValue(DataSourceProperty, value);
    }

    public string ArgumentDataMember
    {
        get => (string)GetValue(ArgumentDataMemberProperty);
        set => SetValue(ArgumentDataMemberProperty, value);
    }

    public IList<ValueDataMember> ValueDataMembers { get; }

    /// <summary>The points the series would draw, in DataSource order.</summary>
    public IReadOnlyList<(object Argument, object Value)> GetPoints()
    {
        var valueMember = ValueDataMembers.FirstOrDefault(m => m.Type == DataMemberType.Value)?.Member;
        if (DataSource is null || string.IsNullOrEmpty(ArgumentDataMember) || string.IsNullOrEmpty(valueMember))
        {
            return [];
        }
        return DataSource.Cast<object>()
            .Where(item => item is not null)
            .Select(item => (Read(item, ArgumentDataMember), Read(item, valueMember)))
            .ToList();
    }

    static object Read(object item, string member) =>
        (item.GetType().GetProperty(member)
            ?? throw new InvalidOperationException($"{item.GetType().Name} has no property {member}.")).GetValue(item);
}
