/*
 * Registers the app's pages, view models and services with the dependency container and builds the
 * MAUI app from them. App and AppShell are single instances. Each page and its view model are
 * transient, while the services are singletons shared by every page. The sign-in client is built
 * from configuration the first time it is resolved. The optional platform callback runs after all
 * shared registrations, so a service type it registers again is the one a single-service resolve
 * returns.
 */
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Services;
using IXVEVO.Phone.BEAM.ViewModels;
using IXVEVO.Phone.BEAM.Views;
using IXVEVO.SureAdmin.Core.Interfaces;
using IXVEVO.SureAdmin.Core.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Client;

namespace IXVEVO.Phone.BEAM;

/// <summary>
/// Builds the app: its pages, view models and services; the platform that starts the app may add
/// its own services before the build.
/// </summary>
public static class MauiProgram
{
    /// <summary>
    /// The sign-in service; the defaults are the public cloud's, and the settings
    /// AzureAD:Authority, AzureAD:ClientId, AzureAD:RedirectUri and AzureAD:InstanceDiscovery
    /// replace them.
    /// </summary>
    private const string DefaultAuthority = "https://login.microsoftonline.com/organizations";

    /// <summary>
    /// The app's registration in the directory; set AzureAD:ClientId to it.
    /// </summary>
    private const string DefaultClientId = "00000000-0000-0000-0000-000000000000";

    public static MauiApp CreateMauiApp(Action<MauiAppBuilder>? platform = null)
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // A single instance, because App takes it in its constructor and wraps it in the Window it
        // creates.
        builder.Services.AddSingleton<AppShell>();
        // Transient pairs: each resolve builds a new page and a new view model, so no page state
        // is shared between resolves.
        builder.Services.AddTransient<MainPage>().AddTransient<MainPageViewModel>();
        builder.Services.AddTransient<AboutPage>().AddTransient<AboutPageViewModel>();
        builder.Services.AddTransient<QRCodePage>().AddTransient<QRCodeViewModel>();
        builder.Services.AddTransient<EnrollmentPage>().AddTransient<EnrollmentPageViewModel>();
        builder.Services.AddTransient<ChallengeResponsePage>().AddTransient<ChallengeResponsePageViewModel>();
        builder.Services.AddTransient<ManageKeysPage>().AddTransient<ManageKeysPageViewModel>();
        builder.Services.AddTransient<KeyDetailsPage>().AddTransient<KeyDetailsPageViewModel>();
        builder.Services.AddTransient<EditKeyPage>().AddTransient<EditKeyPageViewModel>();

        builder.Services.AddSingleton<INavigationService, NavigationService>();
        builder.Services.AddSingleton<IPageDialogService, PageDialogService>();
        builder.Services.AddSingleton<IToastMessage, ToastMessage>();
        builder.Services.AddSingleton<IQrCodeScanningService, QRCodeScanningService>();
        builder.Services.AddSingleton<QrCodeBitmapConvertor>();
        builder.Services.AddSingleton<ISerializerService, PhoneSerializerService>();
        builder.Services.AddSingleton<IHotpService, HotpService>();
        builder.Services.AddSingleton<IPinDecoderService, PinDecoderService>();
        builder.Services.AddSingleton<ISecureCloudStorage, SecureCloudStorage>();
        builder.Services.AddSingleton<IKeyStoreService, KeyStoreService>();
        builder.Services.AddSingleton<IHttpService, HttpService>();
        builder.Services.AddSingleton<IAzureADService, AzureADService>();
        builder.Services.AddSingleton<IKeyManagementService, KeyManagementService>();
        // Exposes the current connectivity instance as a service, so consumers can take it as a
        // constructor dependency.
        builder.Services.AddSingleton(_ => Connectivity.Current);
        builder.Services.AddSingleton(services =>
        {
            // Each setting falls back when it is missing, so with no configuration the client uses
            // the default authority, the default client id and a loopback redirect.
            IConfiguration settings = services.GetRequiredService<IConfiguration>();
            // Instance discovery stays on unless the setting is the text false in any case. For
            // example, "False" turns it off, while "no" or a missing value leaves it on.
            return PublicClientApplicationBuilder.Create(settings["AzureAD:ClientId"] ?? DefaultClientId)
                .WithAuthority(settings["AzureAD:Authority"] ?? DefaultAuthority)
                .WithRedirectUri(settings["AzureAD:RedirectUri"] ?? "http://localhost")
                .WithInstanceDiscovery(!string.Equals(settings["AzureAD:InstanceDiscovery"], "false", StringComparison.OrdinalIgnoreCase))
                .Build();
        });

        // A null callback adds nothing. Anything the callback registers is included in the
        // container that Build seals.
        platform?.Invoke(builder);

        return builder.Build();
    }
}
