/*
 * Start page view model that only sets its title and offers three commands, each navigating by
 * route name with no parameters: to the about page, the QR code scanning page or the key
 * management page.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Resources.AppStrings;
using Strings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;

namespace IXVEVO.Phone.BEAM.ViewModels;

public partial class MainPageViewModel : ViewModelBase
{
    public MainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
        : base(navigationService, pageDialogService)
    {
        Title = Strings.AppTitle;
    }

    [RelayCommand]
    private async Task GoToAboutAsync()
    {
        await NavigationService.NavigateToAsync("AboutPage", null);
    }

    [RelayCommand]
    private async Task ScanQRCode()
    {
        await NavigationService.NavigateToAsync("QRCodePage", null);
    }

    [RelayCommand]
    private async Task GoToManageKeysAsync()
    {
        // Parameters are null because the key list loads its data itself when it is navigated to.
        await NavigationService.NavigateToAsync("ManageKeysPage", null);
    }
}
