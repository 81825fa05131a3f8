/*
 * Builds the MAUI application. An environment-specific JSON settings file, embedded as a resource,
 * is merged with PRILALIN_ environment variables into the builder configuration. The builder then
 * registers services, API resources, repositories, pages and popups in the dependency injection
 * container. The order of steps matters: configuration must be merged before RegisterServices
 * reads AppSettings and before ConfigureLogging reads the Serilog section, and ConfigureLogging
 * runs after RegisterServices because it resolves the secure storage helper from the
 * registrations. A single HttpClient is shared by every API resource, and unhandled exceptions are
 * logged as fatal, flushed and rethrown.
 */
using prilalin.lorremex.common;
using prilalin.lorremex.common.Helpers;
using prilalin.lorremex.common.Interfaces;
using prilalin.lorremex.common.MessagesCenter;
using prilalin.lorremex.PrilalinServices;
using prilalin.lorremex.Features.Auth;
using prilalin.lorremex.Features.Favorites;
using prilalin.lorremex.Features.Home;
using prilalin.lorremex.Features.Intro;
using prilalin.lorremex.Features.Network;
using prilalin.lorremex.Features.Network.Configurations;
using prilalin.lorremex.Features.Network.User;
using prilalin.lorremex.Features.Network.Wizard;
using prilalin.lorremex.Features.OfflineEdit;
using prilalin.lorremex.Features.Privacy;
using prilalin.lorremex.Features.Support;
using prilalin.lorremex.Features.TelemetryChart;
using prilalin.lorremex.Features.User;
using prilalin.lorremex.Features.User.ContentViews;
using prilalin.lorremex.Features.Wallbox;
using prilalin.lorremex.Features.Wallbox.Block;
using prilalin.lorremex.Features.Wallbox.Configuration;
using prilalin.lorremex.Features.Wallbox.Configuration.SuperAdmin;
using prilalin.lorremex.Features.Wallbox.Details;
using prilalin.lorremex.Features.Wallbox.Wizard;
using prilalin.lorremex.Features.Wallbox.Wizard.Diagnostic;
using prilalin.lorremex.Features.Wallbox.Wizard.MasterSlave;
using prilalin.lorremex.repositories;
using prilalin.lorremex.repositories.Maintenance.Repositories;
using prilalin.lorremex.services;
using prilalin.lorremex.services.AutoMapper;
using prilalin.lorremex.services.OfflineServices;
using prilalin.lorremex.services.Resources;
using prilalin.lorremex.services.Services;
using System.Net.Http.Headers;
using System.Reflection;
using CommunityToolkit.Maui;
using prilalin.lorremex.BLE;
using prilalin.lorremex.BLE.ConnectionWrapper;
using prilalin.lorremex.Components.Content;
using prilalin.lorremex.Helpers;
using prilalin.lorremex.repositories.Cache;
using prilalin.lorremex.services.Helpers;
using prilalin.lorremex.SerilogEnricher;
using DevExpress.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using IConnectivity = prilalin.lorremex.common.Interfaces.IConnectivity;
using IPreferences = prilalin.lorremex.common.Interfaces.IPreferences;
using ISecureStorage = prilalin.lorremex.common.Interfaces.ISecureStorage;
using IWebAuthenticator = prilalin.lorremex.common.Interfaces.IWebAuthenticator;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using vellevo;
using ZXing.Net.Maui.Controls;

namespace prilalin.lorremex;

/// <summary>
/// Holds the entry method CreateMauiApp plus extension methods on MauiAppBuilder; each extension
/// returns the same builder so the calls can be chained.
/// </summary>
public static class MauiProgram
{
    /// <summary>
    /// Prefix of the embedded resource name, so the settings JSON must sit under this namespace in
    /// the assembly that holds PrilalinSettings.
    /// </summary>
    private const string Namespace = "prilalin.lorremex.common";

    /// <summary>
    /// Read once when the class is first used; CreateMauiApp compares it against "Dev2" and "Qa" to
    /// decide whether Serilog is configured.
    /// </summary>
    private static readonly string Env = EnvHelper.GetEnvVariable;

    /// <summary>
    /// The environment name is put into the file name, e.g. "Dev2" gives "appsettings.Dev2.json".
    /// </summary>
    private static readonly string FileName = $"appsettings.{EnvHelper.GetEnvVariable}.json";

    /// <summary>
    /// Creates the MAUI application.
    /// </summary>
    /// <returns>MauiApp object instance</returns>
    public static MauiApp CreateMauiApp()
    {
        // The builder's Configuration and Services collections are filled by the steps below, and
        // nothing is resolved from the final container until Build runs.
        var builder = MauiApp.CreateBuilder();
        // The second argument is the alias that XAML and code use as the FontFamily for this icon
        // font.
        builder
            .ConfigureFonts(fonts => { fonts.AddFont("ico_eco_dark_font.ttf", "ico_eco_dark_font"); });

        // The settings file is looked up in the assembly that holds PrilalinSettings, so the JSON must
        // be embedded as a resource in that assembly.
        var thisAssembly = typeof(PrilalinSettings).GetTypeInfo().Assembly;
        // The resource name is the namespace plus the file name, e.g.
        // "prilalin.lorremex.common.appsettings.Qa.json". A different folder or namespace for the file
        // changes this name and the lookup no longer finds it.
        using (Stream? stream = thisAssembly.GetManifestResourceStream($"{Namespace}.{FileName}"))
        {
            // Build reads the JSON at this point, so disposing the stream at the end of the using
            // block does not affect the loaded values.
            // Variables named PRILALIN_<key> override the file, e.g. the backend address a test
            // host started.
            IConfigurationRoot configurationRoot = new ConfigurationBuilder().AddJsonStream(stream).AddEnvironmentVariables("PRILALIN_").Build();
            // Merging into builder.Configuration is what makes the values visible to
            // RegisterServices, which binds AppSettings right away, and to ConfigureLogging, which
            // reads the Serilog section, so this line must stay before the chain below.
            builder.Configuration.AddConfiguration(configurationRoot);

            // RegisterServices must run before ConfigureLogging, since logging setup resolves
            // ISecureStorageHelper from these registrations; UseMauiApp<App> sets the application
            // type that Build will create.
            builder
                .UseMauiApp<App>()
                .RegisterServices()
                .RegisterPages()
                .UseBarcodeReader()
                .UseMauiCommunityToolkit()
                .ConfigureMauiHandlers(handlers => { })
                .UseDevExpress();

            // Serilog is set up only for these two environment names; in any other environment
            // Log.Logger is not assigned here, so the crash handler below writes through whatever
            // static logger exists.
            if (Env is "Dev2" or "Qa")
                builder.ConfigureLogging();

            // Subscribed before Build so that exceptions raised during the rest of startup also
            // reach the handler; it relies on Log.Logger set in ConfigureLogging.
            MauiExceptions.UnhandledException += (sender, e) =>
            {
                // Otherwise, the application will be closed before the logger has a chance to flush the logs.
                Log.Fatal(e.ExceptionObject as Exception, "App failed to handle exception");
                // CloseAndFlush disposes the static logger, so no further Serilog output is
                // written after this point in the process.
                Log.CloseAndFlush();
                throw (Exception)e.ExceptionObject; // We throw the exception to be sure that the app will be close.
            };

            // Build creates the final service provider; registrations added to builder.Services
            // after this point are not seen by it.
            return builder.Build();
        }
    }

    /// <summary>
    /// Register the Logging for the application.
    /// </summary>
    /// <param name="mauiAppBuilder">mauiAppBuilder object instance</param>
    /// <returns>mauiAppBuilder object instance</returns>
    public static MauiAppBuilder ConfigureLogging(this MauiAppBuilder mauiAppBuilder)
    {
        // The default level comes from the "Serilog:MinimumLevel:Default" key, e.g. "Information"
        // becomes LogEventLevel.Information; Enum.Parse is case-sensitive here and throws for a
        // missing or unknown name, which stops startup.
        LoggingLevelSwitch levelSwitch = new()
        {
            MinimumLevel = (LogEventLevel)Enum.Parse(typeof(LogEventLevel),
                mauiAppBuilder.Configuration.GetSection("Serilog:MinimumLevel").GetValue<string>("Default"))
        };
        // Registered as the same instance the logger is controlled by, so any class that resolves
        // LoggingLevelSwitch and sets MinimumLevel changes the level of the running logger.
        mauiAppBuilder.Services.AddSingleton(levelSwitch);

        // ReadFrom.Configuration takes sinks and other settings from the merged configuration.
        // ControlledBy then ties the level to the switch. The user enricher gets its
        // ISecureStorageHelper from a provider built from the registrations at this moment, which
        // is a separate container from the one Build creates later.
        Serilog.Core.Logger logger = new LoggerConfiguration()
            .ReadFrom.Configuration(mauiAppBuilder.Configuration)
            .MinimumLevel.ControlledBy(levelSwitch)
            .Enrich.WithDeviceInfos()
            .Enrich.WithAppVersionInfos()
            .Enrich.WithSessionId()
            .Enrich.WithUserInfos(mauiAppBuilder.Services.BuildServiceProvider().GetRequiredService<ISecureStorageHelper>())
            .CreateLogger();
        // Sets the static Serilog logger, which the unhandled-exception handler in CreateMauiApp
        // writes to and flushes.
        Log.Logger = logger;

        // Removing the default providers means ILogger output from injected loggers goes only to
        // the Serilog logger added next.
        mauiAppBuilder.Logging.ClearProviders();
        mauiAppBuilder.Logging.AddSerilog(logger);

        // Returns the same builder so the call can be chained.
        return mauiAppBuilder;
    }

    /// <summary>
    /// Registers the services required for the Prilalin application.
    /// </summary>
    /// <param name="mauiAppBuilder">The MAUI app builder.</param>
    /// <returns>The updated MAUI app builder.</returns>
    public static MauiAppBuilder RegisterServices(this MauiAppBuilder mauiAppBuilder)
    {
        // http client
        HttpClient webApiHttpClient = new();

        // web api base address
        AppSettings settings = mauiAppBuilder.Configuration.Get<AppSettings>();
        // Every API resource below receives this one client, so its BaseAddress applies to all
        // their requests; new Uri throws at startup if WebApiBaseAddress is null or not an
        // absolute address.
        webApiHttpClient.BaseAddress = new Uri(settings.WebApiBaseAddress);

        // services
        mauiAppBuilder.Services.AddSingleton<IAuthService, AuthService>();
        // Singletons give one shared instance per service provider, so these services keep their
        // state for the app's lifetime; types registered with AddTransient are created anew on
        // each resolve.
        mauiAppBuilder.Services.AddSingleton<IUserBackgroundService, UserBackgroundService>();
        mauiAppBuilder.Services.AddSingleton<IUserService, UserService>();
        mauiAppBuilder.Services.AddSingleton<IBLEMessageValidatorsService, BLEMessageValidatorsService>();
        mauiAppBuilder.Services.AddSingleton<IBleService, BleService>();
        // The interface is served by the synchronized wrapper, while the next registrations add
        // the task synchronizer and the plain BleServiceWrapper, which is resolvable only by its
        // concrete type.
        mauiAppBuilder.Services.AddSingleton<IBleServiceWrapper, SyncronizedBleServiceWrapper>();
        mauiAppBuilder.Services.AddSingleton<ITaskSynchronizer, TaskSynchronizer>();
        mauiAppBuilder.Services.AddSingleton<BleServiceWrapper>();
        // The logging setup resolves this helper while the container is being configured, so this
        // registration must stay in RegisterServices.
        mauiAppBuilder.Services.AddSingleton<ISecureStorageHelper, SecureStorageHelper>();
        mauiAppBuilder.Services.AddSingleton<IDownloadService, DownloadService>();
        // Transient, so each consumer gets its own upload service instance rather than a shared
        // one.
        mauiAppBuilder.Services.AddTransient<IMaintenanceUploadService, MaintenanceUploadService>();
        mauiAppBuilder.Services.AddTransient<IMigrationService, MigrationService>();
        mauiAppBuilder.Services.AddSingleton<IWallboxService, WallboxService>();
        mauiAppBuilder.Services.AddSingleton<ISocketService, SocketService>();
        mauiAppBuilder.Services.AddSingleton<ITelemetryService, TelemetryService>();
        mauiAppBuilder.Services.AddSingleton<IOTAService, OTAService>();
        mauiAppBuilder.Services.AddSingleton<IConnectionService, ConnectionService>();
        mauiAppBuilder.Services.AddSingleton<IDeviceProfileService, DeviceProfileService>();
        mauiAppBuilder.Services.AddSingleton<INetworkConfigurationService, NetworkConfigurationService>();
        mauiAppBuilder.Services.AddSingleton<IPrivacyService, PrivacyService>();
        mauiAppBuilder.Services.AddSingleton<ILanguageService, LanguageService>();
        mauiAppBuilder.Services.AddSingleton<IReportService, ReportService>();
        mauiAppBuilder.Services.AddTransient<IAppConfigurationService, AppConfigurationService>();
        mauiAppBuilder.Services.AddTransient<IOtaConfigurationService, OtaConfigurationService>();
        mauiAppBuilder.Services.AddSingleton<IWallboxCommandsCompatibilityService, WallboxCommandsCompatibilityService>();
        mauiAppBuilder.Services.AddSingleton<INetworkService, NetworkService>();
        mauiAppBuilder.Services.AddSingleton<IFavoritesService, FavoritesService>();
        mauiAppBuilder.Services.AddSingleton<IMaintenanceService, MaintenanceService>();
        mauiAppBuilder.Services.AddSingleton<IOfflineEditService, OfflineEditService>();
        mauiAppBuilder.Services.AddSingleton<IRfidService, RfidService>();
        mauiAppBuilder.Services.AddSingleton<ICountriesService, CountriesService>();
        // The factory captures IdentityAuthorityUrl from the settings bound above, so later
        // changes to configuration do not reach it; being transient, each resolve, including one
        // per API resource, builds a new OidcService.
        mauiAppBuilder.Services.AddTransient<IOidcService>(sp =>
        {
            // The web authenticator here is the project's own IWebAuthenticator, through the using
            // alias at the top, registered further down.
            return new OidcService(
                sp.GetRequiredService<IWebAuthenticator>(),
                settings.IdentityAuthorityUrl);
        });
        mauiAppBuilder.Services.AddSingleton<ICpoService, CpoService>();
        mauiAppBuilder.Services.AddSingleton<IRpcService, RpcService>();
        mauiAppBuilder.Services.AddSingleton<IServerConfigurationService, ServerConfigurationService>();
        mauiAppBuilder.Services.AddSingleton<IVehicleService, VehicleService>();
        mauiAppBuilder.Services.AddSingleton<IBleParametersService, BleParametersService>();
        mauiAppBuilder.Services.AddSingleton<IEvseService, EvseService>();

        // These interfaces map to the project's own abstractions; the using aliases make
        // IConnectivity, IPreferences, ISecureStorage and IWebAuthenticator refer to
        // common.Interfaces, not to the MAUI types of the same name.
        mauiAppBuilder.Services.AddSingleton<IAppVersion, AppVersionHelper>();
        mauiAppBuilder.Services.AddSingleton<IPrilalinMessagingCenter, PrilalinMessagingCenter>();
        mauiAppBuilder.Services.AddSingleton<IMainThread, CustomMainThread>();
        // This singleton is the ISecureStorage passed to every API resource factory below.
        mauiAppBuilder.Services.AddSingleton<ISecureStorage, CustomSecureStorage>();
        mauiAppBuilder.Services.AddSingleton<IConnectivity, CustomConnectivity>();
        mauiAppBuilder.Services.AddSingleton<IPreferences, CustomPreferences>();
        mauiAppBuilder.Services.AddSingleton<IWebAuthenticator, CustomWebAuthenticator>();
        // Registered as a singleton, so a single NavigationService instance is shared by every
        // view model that resolves INavigationService.
        mauiAppBuilder.Services.AddSingleton<INavigationService, NavigationService>();

        // api resources
        mauiAppBuilder.Services.AddTransient<IRfidResource>(sp => new RfidResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        // Each resource factory follows the same pattern: the shared HttpClient, a fresh
        // IOidcService and the singleton secure storage are passed to the constructor on every
        // resolve.
        mauiAppBuilder.Services.AddTransient<INetworkApiResource>(sp => new NetworkApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<ITelemetryApiResource>(
            sp => new TelemetryApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        // The same shared client is captured by this lambda, so requests from the user resource go
        // to the same base address as all other resources.
        mauiAppBuilder.Services.AddTransient<IUserApiResource>(
            sp => new UserApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<ICountriesResource>(
            sp => new CountriesResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IDeviceProfileApiResource>(
            sp => new DeviceProfileApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IAppConfigurationApiResource>(
            sp => new AppConfigurationApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IOtaConfigurationApiResource>(
            sp => new OtaConfigurationApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        // Maintenance API calls use the same shared client and a new OIDC service instance per
        // resolve.
        mauiAppBuilder.Services.AddTransient<IMaintenanceApiResource>(
            sp => new MaintenanceApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IPrilalinOtaApiResource>(
            sp => new PrilalinOtaApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<ICpoApiResource>(
            sp => new CpoApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IRpcResource>(
            sp => new RpcResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IAuthApiResource>(
            sp => new AuthApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        // Unlike the other resources, this one is built with the client only, with no OIDC service
        // or secure storage passed in.
        mauiAppBuilder.Services.AddTransient<IServerConfigurationApiResource>(
            sp => new ServerConfigurationApiResource(webApiHttpClient));
        mauiAppBuilder.Services.AddTransient<IVehicleApiResource>(
            sp => new VehicleApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        mauiAppBuilder.Services.AddTransient<IEvseApiResource>(
            sp => new EvseApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));
        // The last resource factory, built the same way as the others with the shared HttpClient,
        // a new OIDC service and the singleton secure storage.
        mauiAppBuilder.Services.AddTransient<ISocketApiResource>(sp => new SocketApiResource(webApiHttpClient, sp.GetRequiredService<IOidcService>(), sp.GetRequiredService<ISecureStorage>()));

        // repositories
        mauiAppBuilder.Services.AddTransient<IUserRepository, UserRepository>();
        // Repositories are transient, so each consumer gets a new instance; any state they share
        // must live in what they depend on.
        mauiAppBuilder.Services.AddTransient<IAttributeRepository, AttributeRepository>();
        mauiAppBuilder.Services.AddTransient<IMigrationRepository, MigrationRepository>();
        mauiAppBuilder.Services.AddTransient<IMasterRepository, MasterRepository>();
        mauiAppBuilder.Services.AddTransient<IWallboxRepository, WallboxRepository>();
        mauiAppBuilder.Services.AddTransient<IFirmwareRepository, FirmwareRepository>();
        mauiAppBuilder.Services.AddTransient<IUserWallboxRepository, UserWallboxRepository>();
        mauiAppBuilder.Services.AddTransient<IDeviceProfileRepository, DeviceProfileRepository>();
        mauiAppBuilder.Services.AddTransient<IPrivacyRepository, PrivacyRepository>();
        mauiAppBuilder.Services.AddTransient<IAppConfigurationRepository, AppConfigurationRepository>();
        mauiAppBuilder.Services.AddTransient<IOtaConfigurationRepository, OtaConfigurationRepository>();
        mauiAppBuilder.Services.AddTransient<IWallboxMaintenanceRepository, WallboxMaintenanceRepository>();
        mauiAppBuilder.Services.AddTransient<INetworkMaintenanceRepository, NetworkMaintenanceRepository>();
        // This and the other "ToUpload" repositories are transient like the rest, so each consumer
        // gets a new instance.
        mauiAppBuilder.Services.AddTransient<INetworkRegistryToUploadRepository, NetworkRegistryToUploadRepository>();
        mauiAppBuilder.Services.AddTransient<IWallboxToUploadRepository, WallboxToUploadRepository>();
        mauiAppBuilder.Services.AddTransient<IUpdateableFirmwaresRepository, UpdateableFirmwaresRepository>();
        mauiAppBuilder.Services.AddTransient<IWallboxFirmwareToUploadRepository, WallboxFirmwareToUploadRepository>();
        mauiAppBuilder.Services.AddTransient<IWallboxVersionMaintenanceRepository, WallboxVersionMaintenanceRepository>();

        // Transient, so each resolve of ISendMessages gives a new GenericMessageSender.
        mauiAppBuilder.Services.AddTransient<ISendMessages, GenericMessageSender>();

        //cache
        CacheRepository cacheRepo = new CacheRepository(FileSystem.AppDataDirectory);
        // The repository is created once with the app data directory, and the lambda always
        // returns that same object, so despite AddTransient every consumer shares one instance.
        mauiAppBuilder.Services.AddTransient<ICacheRepository>(sp => cacheRepo);

        // auto mapper
        var mapper = AutoMapperConfig.BuildMapper();
        // The mapper is built once and the lambda returns that same instance on every resolve; it
        // is registered under the static type that BuildMapper returns.
        mauiAppBuilder.Services.AddTransient(sp => mapper);

        // weak event manager
        mauiAppBuilder.Services.AddTransient(typeof(IWeakEventManager<>), typeof(MauiWeakEventManager<>));
        // The non-generic interface is mapped separately, since the open generic registration
        // above does not cover it.
        mauiAppBuilder.Services.AddTransient(typeof(IWeakEventManager), typeof(MauiWeakEventManager));

        // The last registration in this method; like the other transient entries, each resolve
        // gives a new CloseService.
        mauiAppBuilder.Services.AddTransient<ICloseService, CloseService>();

        // Returns the same builder so CreateMauiApp can continue the chain.
        return mauiAppBuilder;
    }

    /// <summary>
    /// Registers the pages for the Prilalin application.
    /// </summary>
    /// <param name="mauiAppBuilder">The MAUI app builder.</param>
    /// <returns>The MAUI app builder with the registered pages.</returns>
    public static MauiAppBuilder RegisterPages(this MauiAppBuilder mauiAppBuilder)
    {
        // Registers the page and its view model as transient; this one gets no Shell route here,
        // unlike the routed pages below.
        mauiAppBuilder.Services.AddTransient<IntroPage, IntroViewModel>();
        // Registers the page and view model and a Shell route with this exact string, so
        // navigation by route must use "RegistrationPage" character for character.
        mauiAppBuilder.Services.AddTransientWithShellRoute<RegistrationPage, RegistrationViewModel>("RegistrationPage");
        // Popup registrations add the popup and its view model so the Community Toolkit popup
        // service can create them together.
        mauiAppBuilder.Services.AddTransientPopup<CountryPickerPopup, CountryPickerViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<VehicleSchedulePopup, VehicleSchedulePopupViewModel>();
        // Like IntroPage, LoginPage gets no route string from this registration.
        mauiAppBuilder.Services.AddTransient<LoginPage, LoginViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<PrivacyPage, PrivacyViewModel>("PrivacyPage");
        // Home and Favorites pages are also registered without a route here, unlike their
        // neighbors.
        mauiAppBuilder.Services.AddTransient<HomePage, HomeViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<SupportPage, SupportViewModel>("SupportPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkPage, NetworkViewModel>("NetworkPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkMemberPage, NetworkMemberViewModel>("NetworkMemberPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<UserPage, UserViewModel>("UserPage");
        mauiAppBuilder.Services.AddTransient<FavoritesPage, FavoritesViewModel>();
        // Route names here match the class names; renaming a page class does not change its route,
        // which stays the string given.
        mauiAppBuilder.Services.AddTransientWithShellRoute<ConfigurationPage, ConfigurationPageViewModel>("ConfigurationPage");
        mauiAppBuilder.Services.AddTransientPopup<SchedulePopup, SchedulePopupViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<WiFiPage, WiFiViewModel>("WiFiPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<WifiCredentialsPage, WifiCredentialsViewModel>("WifiCredentialsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SuccessPage, SuccessPageViewModel>("SuccessPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<WallboxPage, WallboxPageViewModel>("WallboxPage");
        mauiAppBuilder.Services.AddTransientPopup<ChangeWallboxNamePopup, ChangeWallboxNameViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<EditNetworkCostPopup, EditNetworkCostPopupViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<ConfigurationOcppPage, ConfigurationOcppPageViewModel>("ConfigurationOcppPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkMemberDetailPage, NetworkMemberDetailPageViewModel>("NetworkMemberDetailPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AutoUpdateConfigurationPage, AutoUpdateConfigurationPageViewModel>("AutoUpdateConfigurationPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<AddRfidPage, AddRfidViewModel>("AddRfidPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NewNetworkMemberPage, NewNetworkMemberPageViewModel>("NewNetworkMemberPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkCreateElectricalPage, NetworkCreateElectricalViewModel>("NetworkCreateElectricalPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkCreatePage, NetworkCreateViewModel>("NetworkCreatePage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkCreatePhotovoltaicPage, NetworkCreatePhotovoltaicViewModel>("NetworkCreatePhotovoltaicPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<RfidDetailPage, RfidDetailViewModel>("RfidDetailPage");
        // The master-slave wizard pages each get their own route, so each step can be navigated to
        // by its class-name string.
        mauiAppBuilder.Services.AddTransientWithShellRoute<MasterSlaveConfigPowerPage, MasterSlaveConfigPowerViewModel>("MasterSlaveConfigPowerPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<MasterSlaveWiringPage, MasterSlaveWiringViewModel>("MasterSlaveWiringPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SetupThreePhaseMasterSlavePage, SetupThreePhaseMasterSlaveViewModel>("SetupThreePhaseMasterSlavePage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<MasterSlaveParametersPage, MasterSlaveParametersViewModel>("MasterSlaveParametersPage");
        // TelemetryFilterPage is registered as a popup although its name ends in Page, so it is
        // shown through the popup service rather than by route.
        mauiAppBuilder.Services.AddTransientPopup<TelemetryFilterPage, TelemetryFilterViewModel>();
        // The popup and its view model have different base names, so the pairing is set only by
        // this line.
        mauiAppBuilder.Services.AddTransientPopup<SelectWbPopup, NewNetworkMemberPageSelectWbViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<DevicesUpdateDetailsPopup, DevicesUpdateDetailsViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<TimeZonePickerPopup, TimeZonePickerViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<TelemetryChartPage, TelemetryChartViewModel>("TelemetryChartPage");
        // The pairing flow pages have routes without the Page suffix; navigation must use
        // "PairIntro", "PairScan" and "PairSerialManually" as written.
        mauiAppBuilder.Services.AddTransientWithShellRoute<PairIntro, PairIntroViewModel>("PairIntro");
        mauiAppBuilder.Services.AddTransientWithShellRoute<PairScan, PairScanViewModel>("PairScan");
        mauiAppBuilder.Services.AddTransientWithShellRoute<PairSerialManually, PairSerialManuallyViewModel>("PairSerialManually");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ConnectionPage, ConnectionPageViewModel>("ConnectionPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChooseNetworkLayout, ChooseNetworkLayoutViewModel>("ChooseNetworkLayout");
        mauiAppBuilder.Services.AddTransientWithShellRoute<LayoutInformationPage, LayoutInformationViewModel>("LayoutInformationPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<DownloadOtaPage, DownloadOtaPageViewModel>("DownloadOtaPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChangeUserPage, ChangeUserViewModel>("ChangeUserPage");
        // PopupInfoPage is also registered as a popup despite its Page suffix.
        mauiAppBuilder.Services.AddTransientPopup<PopupInfoPage, PopupInfoViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<WallboxUpdatePage, WallboxUpdatePageViewModel>("WallboxUpdatePage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<UpdateAppVersionPage, UpdateAppVersionViewModel>("UpdateAppVersionPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<InstallationPage, InstallationPageViewModel>("InstallationPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<BlockingPage, BlockingPageViewModel>("BlockingPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<BlockUnblockPairPage, BlockUnblockPairViewModel>("BlockUnblockPairPage");
        // Like the other pairing pages, this route has no Page suffix: "PairSuccess".
        mauiAppBuilder.Services.AddTransientWithShellRoute<PairSuccess, PairSuccessViewModel>("PairSuccess");
        mauiAppBuilder.Services.AddTransientPopup<BatteryPercentagePopup, BatteryPercentagePopupViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<AdvancedConfigurationPage, AdvancedConfigurationPageViewModel>("AdvancedConfigurationPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<DrycontactConfigurationPage, DrycontactConfigurationPageViewModel>("DrycontactConfigurationPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<WallboxConfigurationDetailsPage, WallboxConfigurationDetailsPageViewModel>("WallboxConfigurationDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkDetailsPage, NetworkDetailsPageViewModel>("NetworkDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkPowerManagementPage, NetworkPowerManagementViewModel>("NetworkPowerManagementPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChargingProgrammingPage, ChargingProgrammingViewModel>("ChargingProgrammingPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChargingProgrammingSchedulesPage, ChargingProgrammingSchedulesViewModel>("ChargingProgrammingSchedulesPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<ChooseInternetConnectionPage, ChooseInternetConnectionViewModel>("ChooseInternetConnectionPage");
        mauiAppBuilder.Services.AddTransientPopup<MaxRechargePowerPopup, MaxRechargePowerPopupViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<MaxPowerInfoPopup, MaxPowerInfoPopupViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<ChangeRfidNamePopup, ChangeRfidNameViewModel>();
        mauiAppBuilder.Services.AddTransientPopup<EditVehicleDataPopup, EditVehicleDataViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<SwitchMonoPhaseThreePhasePage, SwitchMonoPhaseThreePhaseViewModel>("SwitchMonoPhaseThreePhasePage");
        // The route string keeps the lowercase "admin" of the class name,
        // "SuperadminConfigurationPage", and must be matched exactly.
        mauiAppBuilder.Services.AddTransientWithShellRoute<SuperadminConfigurationPage, SuperadminConfigurationViewModel>("SuperadminConfigurationPage");
        mauiAppBuilder.Services.AddTransientPopup<SetServerLinkPopup, SetServerLinkPopupViewModel>();
        mauiAppBuilder.Services.AddTransientWithShellRoute<NetworkParametersPage, NetworkParametersViewModel>("NetworkParametersPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<SessionDetailsPage, SessionDetailsViewModel>("SessionDetailsPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<CheckConnectivityPage, CheckConnectivityViewModel>("CheckConnectivityPage");
        mauiAppBuilder.Services.AddTransientWithShellRoute<UrbanDiagnosticPage, UrbanDiagnosticPageViewModel>("UrbanDiagnosticPage");
        // The last popup registered; its view model is created along with it through the popup
        // service.
        mauiAppBuilder.Services.AddTransientPopup<GenericEditPopup, GenericEditPopupViewModel>();

        // Returns the same builder so the chain in CreateMauiApp continues with the barcode reader
        // setup.
        return mauiAppBuilder;
    }
}
