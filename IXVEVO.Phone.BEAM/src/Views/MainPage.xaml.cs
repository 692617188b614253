using IXVEVO.Phone.BEAM.ViewModels;

namespace IXVEVO.Phone.BEAM.Views;

/// <summary>
/// The start page: scan a QR code, manage the stored keys, or read about the app.
/// </summary>
public partial class MainPage : ContentPage
{
	public MainPage(MainPageViewModel mainPageViewModel)
	{
		InitializeComponent();
		BindingContext = mainPageViewModel;
	}
}
