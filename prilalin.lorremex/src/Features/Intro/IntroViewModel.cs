using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Dto;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Features.Intro;

/// <summary>
/// The slides of a first start. Finishing or skipping them is remembered in the IntroSkipped
/// preference, which App reads at start, and opens the sign-in shell.
/// </summary>
public partial class IntroViewModel : BaseViewModel
{
    public const string IntroSkippedKey = "IntroSkipped";

    public ObservableCollection<IntroModel> Items { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentItem), nameof(IsLastItem), nameof(NextText))]
    private int _position;

    public IntroModel CurrentItem => Items[Math.Clamp(Position, 0, Items.Count - 1)];

    public bool IsLastItem => Position >= Items.Count - 1;

    public string NextText => IsLastItem ? Localizator.Instance["IntroStart"] : Localizator.Instance["Next"];

    public IntroViewModel(ISendMessages sender, IConnectionService connectionService) : base(sender, connectionService)
    {
        // The intro is the root of its shell: there is nothing to go back to.
        HasBackButton = false;
        Items = new ObservableCollection<IntroModel>
        {
            new() { Title = Localizator.Instance["IntroTitle1"], SubTitle = Localizator.Instance["IntroSubTitle1"], Source = "login_image" },
            new() { Title = Localizator.Instance["IntroTitle2"], SubTitle = Localizator.Instance["IntroSubTitle2"], Source = "illustrazione_wizard.png" },
            new() { Title = Localizator.Instance["IntroTitle3"], SubTitle = Localizator.Instance["IntroSubTitle3"], Source = "ico_network_new.png" }
        };
    }

    /// <summary>
    /// On the last slide Next finishes the intro.
    /// </summary>
    [RelayCommand]
    private void Next()
    {
        if (IsLastItem)
        {
            Finish();
            return;
        }

        Position++;
    }

    [RelayCommand]
    private void Previous()
    {
        if (Position > 0)
        {
            Position--;
        }
    }

    [RelayCommand]
    private void Skip()
    {
        Finish();
    }

    private void Finish()
    {
        // Stored first, so the next start opens the sign-in shell even if this one ends now.
        Preferences.Set(IntroSkippedKey, true);

        // Posted like the other shell switches, so the shell is replaced after this command ends.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _sender.SendMessage(this, TabMessage.Create(GetType(), TabMessages.GoToAuth));
        });
    }
}
