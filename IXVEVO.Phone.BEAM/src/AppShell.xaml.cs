using IXVEVO.Phone.BEAM.Views;

namespace IXVEVO.Phone.BEAM;

/// <summary>
/// MainPage is the root; every other page is a route pushed on top of it.
/// </summary>
public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();

        Routing.RegisterRoute(nameof(AboutPage), typeof(AboutPage));
        Routing.RegisterRoute(nameof(QRCodePage), typeof(QRCodePage));
        Routing.RegisterRoute(nameof(EnrollmentPage), typeof(EnrollmentPage));
        Routing.RegisterRoute(nameof(ChallengeResponsePage), typeof(ChallengeResponsePage));
        Routing.RegisterRoute(nameof(ManageKeysPage), typeof(ManageKeysPage));
        Routing.RegisterRoute(nameof(KeyDetailsPage), typeof(KeyDetailsPage));
        Routing.RegisterRoute(nameof(EditKeyPage), typeof(EditKeyPage));
    }
}
