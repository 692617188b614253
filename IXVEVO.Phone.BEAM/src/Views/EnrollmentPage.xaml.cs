/*
 * Code-behind for an enrollment page that binds to a constructor-injected view model and forwards
 * lifecycle and text-change events to it. Size changes switch two frames between Landscape and
 * Portrait visual states, and on iOS orientation changes also shift the title label's margin.
 * Arriving calls the view model's OnNavigatedTo, leaving calls ClearState, and the back button
 * goes to the main page through Shell.
 */
using CommunityToolkit.Mvvm.Messaging;
using IXVEVO.Phone.BEAM.Services;
using IXVEVO.Phone.BEAM.ViewModels;
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Maui.Devices;

namespace IXVEVO.Phone.BEAM.Views;

public partial class EnrollmentPage
{
    readonly EnrollmentPageViewModel enrollmentPageViewModel;

    public EnrollmentPage(EnrollmentPageViewModel enrollmentPageViewModel)
    {
        InitializeComponent();

        this.enrollmentPageViewModel = enrollmentPageViewModel;
        BindingContext = enrollmentPageViewModel;
        SizeChanged += (_, args) =>
        {
            // Equal width and height counts as Portrait; for example, 800 by 400 gives Landscape.
            var state = this.Width > this.Height ? "Landscape" : "Portrait";
            VisualStateManager.GoToState(ContentFrame, state);
            VisualStateManager.GoToState(ActivityFrame, state);
        };

        Title = enrollmentPageViewModel.Title;

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            UpdateTitleAlignment(DeviceDisplay.MainDisplayInfo.Orientation);
            // DeviceDisplay's event is static, so this handler stays attached until OnDisappearing
            // removes it.
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        }
    }
    
    
    void DeviceDisplay_MainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            UpdateTitleAlignment(e.DisplayInfo.Orientation);
        }
    }

    void UpdateTitleAlignment(DisplayOrientation orientation)
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            if (orientation == DisplayOrientation.Landscape)
            {
                TitleLabel.HorizontalOptions = LayoutOptions.Center;
                // Both orientations keep the label centered and differ only in the left margin: 15
                // in landscape, -35 in portrait.
                TitleLabel.Margin = new Thickness(15, 0, 0, 0);
            }
            else
            {
                TitleLabel.HorizontalOptions = LayoutOptions.Center;
                TitleLabel.Margin = new Thickness(-35, 0, 0, 0);
            }
        }
    }

    protected override bool OnBackButtonPressed()
    {
        Shell.Current.GoToAsync($"////{nameof(MainPage)}");
        // Returning true marks the press as handled, so the default back navigation does not also
        // run; the Shell navigation is not awaited.
        return true;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        enrollmentPageViewModel.IsBusy = true;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        enrollmentPageViewModel.OnNavigatedTo();
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        
        enrollmentPageViewModel.ClearState();
    }

    void Text_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Both text handlers recompute the button state on every keystroke in either field.
        enrollmentPageViewModel.IsButtonEnabled = enrollmentPageViewModel.ValidatePassPhraseCanExecute();
    }
    
    void Email_TextChanged(object sender, TextChangedEventArgs e)
    {
        enrollmentPageViewModel.IsButtonEnabled = enrollmentPageViewModel.ValidatePassPhraseCanExecute();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }
    }
}
