/*
 * Code-behind for a key-editing page bound to EditKeyPageViewModel. It passes navigation events on
 * to the view model and switches a named frame's visual state on resize. The button is enabled
 * only when the entered name differs from the package's current KeyName. On iOS it also shifts the
 * title label's margin as the display orientation changes, and it unsubscribes from that event
 * when the page disappears.
 */
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Services;
using IXVEVO.Phone.BEAM.ViewModels;
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
namespace IXVEVO.Phone.BEAM.Views;

public partial class EditKeyPage : ContentPage
{
	private readonly EditKeyPageViewModel editKeyPageViewModel;

	public EditKeyPage(EditKeyPageViewModel editKeyPageViewModel)
	{
		InitializeComponent();
		this.editKeyPageViewModel = editKeyPageViewModel;
		BindingContext = editKeyPageViewModel;
		SizeChanged += delegate
		{
			string stateName = Width > Height ? "Landscape" : "Portrait";
			VisualStateManager.GoToState(ContentFrame, stateName);
		};
		// The title is copied once here rather than bound, so later changes to the view model's
		// Title do not reach the page.
		Title = editKeyPageViewModel.Title;
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			// This aligns the title for the orientation at construction time, before any display
			// change fires.
			UpdateTitleAlignment(DeviceDisplay.MainDisplayInfo.Orientation);
			DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
		}
	}

	private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
	{
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			UpdateTitleAlignment(e.DisplayInfo.Orientation);
		}
	}

	/// <summary>
	/// The platform is re-checked so that calls on other platforms do nothing. Both branches center
	/// the label; only the left margin differs, 15 in landscape and -35 for any other orientation.
	/// </summary>
	private void UpdateTitleAlignment(DisplayOrientation orientation)
	{
		if (DeviceInfo.Platform != DevicePlatform.iOS)
		{
			return;
		}
		if (orientation == DisplayOrientation.Landscape)
		{
			TitleLabel.HorizontalOptions = LayoutOptions.Center;
			TitleLabel.Margin = new Thickness(15, 0, 0, 0);
		}
		else
		{
			TitleLabel.HorizontalOptions = LayoutOptions.Center;
			TitleLabel.Margin = new Thickness(-35, 0, 0, 0);
		}
	}

	protected override bool OnBackButtonPressed()
	{
		// Returning true suppresses the default back navigation, so the page goes to
		// KeyDetailsPage instead.
		Shell.Current.GoToAsync("//KeyDetailsPage");
		return true;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		editKeyPageViewModel.IsBusy = true;
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		editKeyPageViewModel.OnNavigatedTo();
	}

	protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
	{
		base.OnNavigatedFrom(args);
		editKeyPageViewModel.ClearState();
	}

	private void Text_TextChanged(object sender, TextChangedEventArgs e)
	{
		// The comparison is ordinal and case-sensitive. With KeyName "Door", the text "Door" or an
		// empty text disables the button, while "door" enables it. An empty KeyName always
		// disables it.
		if (text.Text == editKeyPageViewModel.Package.KeyName || string.IsNullOrEmpty(text.Text) || string.IsNullOrEmpty(editKeyPageViewModel.Package.KeyName))
		{
			editKeyPageViewModel.IsButtonEnabled = false;
		}
		else
		{
			editKeyPageViewModel.IsButtonEnabled = true;
		}
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			// This removes the handler added in the constructor, under the same iOS-only
			// condition.
			DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
		}
	}
}
