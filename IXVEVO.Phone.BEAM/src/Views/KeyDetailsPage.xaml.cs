/*
 * Code-behind for a page that uses its injected view model as the binding context, copies the view
 * model's title once and drives the view model's busy flag and state reset from page lifecycle
 * events. On iOS it keeps TitleLabel centred and changes its left margin by orientation. It reads
 * the orientation once at construction and then on each display-info change until the page
 * disappears. The hardware back button is redirected to the ManageKeysPage route.
 */
using IXVEVO.Phone.BEAM.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace IXVEVO.Phone.BEAM.Views;

/// <summary>
/// The Key Details Page
/// </summary>
public partial class KeyDetailsPage : ContentPage
{
    private readonly KeyDetailsPageViewModel keyDetailsPageViewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyDetailsPage"/> class.
    /// </summary>
    public KeyDetailsPage(KeyDetailsPageViewModel keyDetailsPageViewModel)
    {
        InitializeComponent();

        this.keyDetailsPageViewModel = keyDetailsPageViewModel;

        BindingContext = this.keyDetailsPageViewModel;

        // Assigned once, so later changes to the view model's Title do not update the page title.
        Title = this.keyDetailsPageViewModel.Title;

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Applied immediately, because the event only fires on later display changes.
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

    private void UpdateTitleAlignment(DisplayOrientation orientation)
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            if (orientation == DisplayOrientation.Landscape)
            {
                TitleLabel.HorizontalOptions = LayoutOptions.Center;
                // Landscape uses a left margin of 15 and portrait uses -35, and the label stays
                // centred in both.
                TitleLabel.Margin = new Thickness(15, 0, 0, 0);
            }
            else
            {
                TitleLabel.HorizontalOptions = LayoutOptions.Center;
                TitleLabel.Margin = new Thickness(-35, 0, 0, 0);
            }
        }
    }

    /// <inheritdoc/>
    protected override bool OnBackButtonPressed()
    {
        _ = Shell.Current.GoToAsync("//ManageKeysPage");
        // Returning true marks the press as handled, so the default back navigation does not also
        // run. The navigation task is discarded, not awaited.
        return true;
    }

    /// <inheritdoc/>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Force the loader to be displayed at the beginning of any query page.
        keyDetailsPageViewModel.IsBusy = true;
    }

    /// <inheritdoc/>
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Clears the busy flag that OnAppearing set.
        keyDetailsPageViewModel.IsBusy = false;
    }

    /// <inheritdoc/>
    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        keyDetailsPageViewModel.ClearState();
    }

    /// <inheritdoc />
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // unsubscribe from event to avoid memory leaks
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }
    }
}
