/*
 * Tab-bar shell bound to itself that disables tab clicks while an alert message is active and
 * retitles its four tabs when the user's language changes; both reactions are wired in the
 * constructor.
 */
using prilalin.lorremex.common;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.Features.Favorites;
using prilalin.lorremex.Features.Home;
using prilalin.lorremex.Features.Support;
using prilalin.lorremex.Features.User;
using prilalin.lorremex.services.CustomEventArgs;
using prilalin.lorremex.services.Services;

namespace prilalin.lorremex.Shells;

public partial class TabsShell : Shell
{
    private readonly ISendMessages _sender;
    private readonly IUserService _userService;

    private bool _canClickTab = true;
    public bool CanClickTab
    {
        get => _canClickTab;
        set
        {
            _canClickTab = value;
            // Notifies bindings, since the shell is its own BindingContext.
            OnPropertyChanged(nameof(CanClickTab));
        }
    }

    #region Constructors

    public TabsShell(ISendMessages sender, IUserService userService)
    {
        InitializeComponent();

        _sender = sender;
        _userService = userService;
        BindingContext = this;

        // Runs after InitializeComponent so TabBar exists when a language change retitles it.
        SubscribeEvents();
    }

    private void SubscribeEvents()
    {
        _sender.Subscribe<TabMessage<string>>(this, async (m) =>
        {
            if (m.Message == TabMessages.ShowAlert)
            {
                // The payload is a boolean string: "True" disables tab clicks, "False" enables
                // them, and anything else makes bool.Parse throw.
                CanClickTab = !bool.Parse(m.Payload);
            }
        });

        _userService.LanguageChanged += (sender, dto) =>
        {
            UpdateTabbarTitles();
        };
    }

    #endregion

    private void UpdateTabbarTitles()
    {
        // Indexes 0 to 3 assume the tab bar holds at least four items in this order; a missing
        // resource key yields a null title.
        TabBar.Items[0].Title = AppResources.ResourceManager.GetString("Favorites", PrilalinSettings.CurrentCulture);
        TabBar.Items[1].Title = AppResources.ResourceManager.GetString("Networks", PrilalinSettings.CurrentCulture);
        TabBar.Items[2].Title = AppResources.ResourceManager.GetString("User", PrilalinSettings.CurrentCulture);
        TabBar.Items[3].Title = AppResources.ResourceManager.GetString("Support", PrilalinSettings.CurrentCulture);
    }

}
