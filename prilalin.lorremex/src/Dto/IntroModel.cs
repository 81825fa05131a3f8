/*
 * Intro slide model; CommunityToolkit generates the Title, SubTitle and Source properties, with
 * change notification, from these fields.
 */
namespace prilalin.lorremex.Dto;

using CommunityToolkit.Mvvm.ComponentModel;

public partial class IntroModel : ObservableObject
{
    [ObservableProperty] private string _title;
    [ObservableProperty] private string _subTitle;
    [ObservableProperty] private string _source;
}
