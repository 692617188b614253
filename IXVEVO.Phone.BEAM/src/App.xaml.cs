using IXVEVO.Phone.BEAM.Models;
using IXVEVO.Phone.BEAM.Services;

namespace IXVEVO.Phone.BEAM;

public partial class App : Application
{
    private readonly AppShell appShell;
    private readonly QrCodeBitmapConvertor qrCodeBitmapConvertor;

    public App(AppShell appShell, QrCodeBitmapConvertor qrCodeBitmapConvertor)
    {
        InitializeComponent();
        this.appShell = appShell;
        this.qrCodeBitmapConvertor = qrCodeBitmapConvertor;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(appShell);
    }

    /// <summary>
    /// An image shared with the app arrives as a content URI; its pixels go to the QR code page,
    /// which reads the code from them.
    /// </summary>
    protected override async void OnAppLinkRequestReceived(Uri uri)
    {
        base.OnAppLinkRequestReceived(uri);

        QRCodeBitmap qrCodeBitmap = qrCodeBitmapConvertor.FromDataString(Android.App.Application.Context.ContentResolver, uri.ToString());
        await Shell.Current.GoToAsync("QRCodePage", new Dictionary<string, object> { { "QRCodeBitmap", qrCodeBitmap } });
    }
}
