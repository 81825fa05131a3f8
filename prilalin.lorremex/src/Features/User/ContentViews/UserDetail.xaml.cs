/*
 * Defines a reusable user-profile form view whose data flows in and out only through bindable
 * properties, so a parent page or view model supplies every value and command by binding. The text
 * fields, such as Email, Name, Password and VATNumber, and the mode flags are TwoWay by default,
 * so a binding declared without an explicit mode carries edits back to the source. The commands
 * and Language are OneWay, so the view only receives them. Each CLR property is a thin wrapper
 * over GetValue and SetValue, and the constructor only loads the paired XAML.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using prilalin.lorremex.Components.FieldSet;
using prilalin.lorremex.Localizations;
using prilalin.lorremex.services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Dispatching;
using Serilog;
using Microsoft.Maui.Graphics;

namespace prilalin.lorremex.Features.User.ContentViews;

public partial class UserDetail : ContentView
{
    /// <summary>
    /// Registered with a null default and TwoWay mode, so the value reads null until a binding or
    /// setter assigns one, and a parent binding with no explicit mode pushes changes made inside
    /// the view back to its source.
    /// </summary>
    public static readonly BindableProperty EmailProperty =
        BindableProperty.Create(nameof(Email), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);
    
    public static readonly BindableProperty NameProperty =
        BindableProperty.Create(nameof(Name), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);
    
    public static readonly BindableProperty SurnameProperty =
        BindableProperty.Create(nameof(Surname), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);
    
    public static readonly BindableProperty TelephoneProperty =
        BindableProperty.Create(nameof(Telephone), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    public static readonly BindableProperty AddressProperty =
        BindableProperty.Create(nameof(Address), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    public static readonly BindableProperty CityProperty =
        BindableProperty.Create(nameof(City), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    public static readonly BindableProperty CapProperty =
        BindableProperty.Create(nameof(Cap), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    public static readonly BindableProperty CountryProperty =
        BindableProperty.Create(nameof(Country), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    /// <summary>
    /// Unlike the string fields, this flag starts as true, so a parent that never binds it reads
    /// true.
    /// </summary>
    public static readonly BindableProperty IsCapVisibleProperty =
    BindableProperty.Create(nameof(IsCapVisible), typeof(bool), typeof(UserDetail), true, BindingMode.TwoWay);

    /// <summary>
    /// OneWay because a command is handed down by the parent and is never written back. Its default
    /// is null until a binding supplies one.
    /// </summary>
    public static readonly BindableProperty SelectCountryCommandProperty =
        BindableProperty.Create(nameof(SelectCountryCommand), typeof(ICommand), typeof(UserDetail), null, BindingMode.OneWay);

    /// <summary>
    /// Starts false. Nothing in this class reacts to the flag changing, because no propertyChanged
    /// callback is registered here.
    /// </summary>
    public static readonly BindableProperty IsEditModeProperty =
        BindableProperty.Create(nameof(IsEditMode), typeof(bool), typeof(UserDetail), false, BindingMode.TwoWay);

    /// <summary>
    /// The only string property that is OneWay, so a value assigned inside the view does not flow
    /// back to the bound source, unlike Country or City.
    /// </summary>
    public static readonly BindableProperty LanguageProperty =
        BindableProperty.Create(nameof(Language), typeof(string), typeof(UserDetail), null, BindingMode.OneWay);

    public static readonly BindableProperty SelectLanguageCommandProperty =
        BindableProperty.Create(nameof(SelectLanguageCommand), typeof(ICommand), typeof(UserDetail), null, BindingMode.OneWay);

    /// <summary>
    /// Defaults to true, the same as IsCapVisible. A parent that never binds it therefore reads
    /// true.
    /// </summary>
    public static readonly BindableProperty IsInstallerProperty =
        BindableProperty.Create(nameof(IsInstaller), typeof(bool), typeof(UserDetail), true, BindingMode.TwoWay);

    public static readonly BindableProperty VATNumberProperty =
        BindableProperty.Create(nameof(VATNumber), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    public static readonly BindableProperty OpenPrivacyPageCommandProperty =
        BindableProperty.Create(nameof(OpenPrivacyPageCommand), typeof(ICommand), typeof(UserDetail), null, BindingMode.OneWay);
    
    /// <summary>
    /// Starts false like IsEditMode. The two flags are independent bindable properties, and this
    /// class does not keep them mutually exclusive.
    /// </summary>
    public static readonly BindableProperty IsRegistrationModeProperty =
    BindableProperty.Create(nameof(IsRegistrationMode), typeof(bool), typeof(UserDetail), false, BindingMode.TwoWay);
    
    /// <summary>
    /// Password and ConfirmPassword are separate TwoWay properties. Nothing in this class compares
    /// them; any matching has to happen in whatever consumes the bound values.
    /// </summary>
    public static readonly BindableProperty PasswordProperty =
    BindableProperty.Create(nameof(Password), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);

    public static readonly BindableProperty ConfirmPasswordProperty =
        BindableProperty.Create(nameof(ConfirmPassword), typeof(string), typeof(UserDetail), null, BindingMode.TwoWay);
    
    /// <summary>
    /// Both consent flags default to false, so they read unchecked until a binding or user action
    /// sets them.
    /// </summary>
    public static readonly BindableProperty IsPrivacyAcceptedProperty =
    BindableProperty.Create(
        nameof(IsPrivacyAccepted),
        typeof(bool),
        typeof(UserDetail),
        false,
        BindingMode.TwoWay);

    public static readonly BindableProperty IsMarketingAcceptedProperty =
        BindableProperty.Create(
            nameof(IsMarketingAccepted),
            typeof(bool),
            typeof(UserDetail),
            false,
            BindingMode.TwoWay);
    
    /// <summary>
    /// The binding engine reads and writes EmailProperty through GetValue and SetValue directly
    /// rather than through this wrapper. Logic added to the setter would therefore be skipped for
    /// bound updates, and a propertyChanged callback passed to BindableProperty.Create is the place
    /// for it.
    /// </summary>
    public string Email
    {
        get { return (string)GetValue(EmailProperty); }
        set { SetValue(EmailProperty, value); }
    }

    public string Name
    {
        get { return (string)GetValue(NameProperty); }
        set { SetValue(NameProperty, value); }
    }

    public string Surname
    {
        get { return (string)GetValue(SurnameProperty); }
        set { SetValue(SurnameProperty, value); }
    }

    public string Telephone
    {
        get { return (string)GetValue(TelephoneProperty); }
        set { SetValue(TelephoneProperty, value); }
    }

    public string Address
    {
        get { return (string)GetValue(AddressProperty); }
        set { SetValue(AddressProperty, value); }
    }

    public string City
    {
        get { return (string)GetValue(CityProperty); }
        set { SetValue(CityProperty, value); }
    }

    public string Cap
    {
        get { return (string)GetValue(CapProperty); }
        set { SetValue(CapProperty, value); }
    }

    public string Country
    {
        get { return (string)GetValue(CountryProperty); }
        set { SetValue(CountryProperty, value); }
    }

    public bool IsCapVisible
    {
        // The cast cannot fail on an unset value, because GetValue returns the registered default,
        // which is true here.
        get { return (bool)GetValue(IsCapVisibleProperty); }
        set { SetValue(IsCapVisibleProperty, value); }
    }

    public ICommand SelectCountryCommand
    {
        get { return (ICommand)GetValue(SelectCountryCommandProperty); }
        set { SetValue(SelectCountryCommandProperty, value); }
    }

    public bool IsEditMode
    {
        get { return (bool)GetValue(IsEditModeProperty); }
        set { SetValue(IsEditModeProperty, value); }
    }

    public string Language
    {
        get { return (string)GetValue(LanguageProperty); }
        set { SetValue(LanguageProperty, value); }
    }

    public ICommand SelectLanguageCommand
    {
        get { return (ICommand)GetValue(SelectLanguageCommandProperty); }
        set { SetValue(SelectLanguageCommandProperty, value); }
    }

    public string VATNumber
    {
        get { return (string)GetValue(VATNumberProperty); }
        set { SetValue(VATNumberProperty, value); }
    }

    /// <summary>
    /// Reads the registered default of true until a binding or the setter replaces it.
    /// </summary>
    public bool IsInstaller
    {
        get { return (bool)GetValue(IsInstallerProperty); }
        set { SetValue(IsInstallerProperty, value); }
    }

    public ICommand OpenPrivacyPageCommand
    {
        get { return (ICommand)GetValue(OpenPrivacyPageCommandProperty); }
        set { SetValue(OpenPrivacyPageCommandProperty, value); }
    }

    public bool IsRegistrationMode
    {
        get { return (bool)GetValue(IsRegistrationModeProperty); }
        set { SetValue(IsRegistrationModeProperty, value); }
    }
    
    public string Password
    {
        get { return (string)GetValue(PasswordProperty); }
        set { SetValue(PasswordProperty, value); }
    }

    public string ConfirmPassword
    {
        get { return (string)GetValue(ConfirmPasswordProperty); }
        set { SetValue(ConfirmPasswordProperty, value); }
    }
    
    public bool IsPrivacyAccepted
    {
        get { return (bool)GetValue(IsPrivacyAcceptedProperty); }
        set { SetValue(IsPrivacyAcceptedProperty, value); }
    }
    
    public bool IsMarketingAccepted
    {
        // This expression-bodied form behaves exactly like the block-bodied wrappers above.
        get => (bool)GetValue(IsMarketingAcceptedProperty);
        set => SetValue(IsMarketingAcceptedProperty, value);
    }
    
    /// <summary>
    /// The constructor only builds the visual tree. The bindable properties already hold their
    /// registered defaults, because those are defined per property rather than assigned here.
    /// </summary>
    public UserDetail()
    {
        // This call is generated from the paired XAML and must run before any element named in
        // that markup is accessed.
        InitializeComponent();
    }
    
}
