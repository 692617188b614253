/*
 * Code-behind for a page bound to ChallengeResponsePageViewModel. It passes appearance and
 * navigation events on to the view model, and it switches two named frames between Landscape and
 * Portrait visual states whenever the page is resized. Back presses go to MainPage.
 */
using System.CodeDom.Compiler;
using Microsoft.Maui.Controls.Xaml;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Services;
using IXVEVO.Phone.BEAM.ViewModels;
using Microsoft.Maui.Controls;
namespace IXVEVO.Phone.BEAM.Views;

public partial class ChallengeResponsePage : ContentPage
{
	private readonly ChallengeResponsePageViewModel challengeResponsePageViewModel;

	public ChallengeResponsePage(ChallengeResponsePageViewModel challengeResponsePageViewModel)
	{
		InitializeComponent();
		this.challengeResponsePageViewModel = challengeResponsePageViewModel;
		BindingContext = challengeResponsePageViewModel;
		// A Width greater than Height picks Landscape, so a square size falls to Portrait. Both
		// frames always get the same state name.
		SizeChanged += delegate
		{
			string stateName = Width > Height ? "Landscape" : "Portrait";
			VisualStateManager.GoToState(ContentFrame, stateName);
			VisualStateManager.GoToState(ActivityFrame, stateName);
		};
	}

	protected override bool OnBackButtonPressed()
	{
		// The navigation task is not awaited. Returning true stops the default back handling, so
		// only this Shell route runs.
		Shell.Current.GoToAsync("////MainPage");
		return true;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// This is set on every appearance, and nothing in this page resets it.
		challengeResponsePageViewModel.IsBusy = true;
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		challengeResponsePageViewModel.OnNavigatedTo();
	}

	protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
	{
		base.OnNavigatedFrom(args);
		challengeResponsePageViewModel.ClearState();
	}

	private void Email_TextChanged(object sender, TextChangedEventArgs e)
	{
		// The button state is recomputed from AzureAuthenticateCanExecute on every change to the
		// email text.
		challengeResponsePageViewModel.IsButtonEnabled = challengeResponsePageViewModel.AzureAuthenticateCanExecute();
	}
}
