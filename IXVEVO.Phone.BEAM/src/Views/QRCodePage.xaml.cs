using IXVEVO.Phone.BEAM.Models;
using IXVEVO.Phone.BEAM.ViewModels;

namespace IXVEVO.Phone.BEAM.Views;

/// <summary>
/// Scans with the camera, or reads the QR code from an image handed to the app
/// ("QRCodeBitmap").
/// </summary>
[QueryProperty(nameof(QRCodeBitmap), "QRCodeBitmap")]
public partial class QRCodePage : ContentPage
{
	private readonly QRCodeViewModel qrCodeViewModel;

	public QRCodePage(QRCodeViewModel qrCodeViewModel)
	{
		InitializeComponent();
		this.qrCodeViewModel = qrCodeViewModel;
		BindingContext = qrCodeViewModel;
	}

	public QRCodeBitmap? QRCodeBitmap { get; set; }

	protected override async void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		// The image is read when the page opens with it; coming back to this page (the Shell
		// hands the same image again) opens the camera.
		await qrCodeViewModel.OnNavigatedTo(args.NavigationType == NavigationType.Pop ? null : QRCodeBitmap);
	}
}
