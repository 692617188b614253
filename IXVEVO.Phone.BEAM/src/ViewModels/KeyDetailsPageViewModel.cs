/*
 * Shows one enrollment package, which arrives through the "Package" query parameter, and offers
 * edit and delete commands that do nothing while the package is not valid. Deleting asks for
 * confirmation and removes the key from the key store by its KeyId. On success it returns to the
 * key list with a short toast; when removal fails it shows an alert and navigates back. ClearState
 * swaps in a fresh empty package.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using IXVEVO.Phone.BEAM.Resources.AppStrings;
using Microsoft.Maui.Controls;
using Strings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;

namespace IXVEVO.Phone.BEAM.ViewModels;

[QueryProperty(nameof(Package), "Package")]
public partial class KeyDetailsPageViewModel : ViewModelBase
{
    [ObservableProperty]
    public CentralEnrollmentPackage package;

    private IKeyStoreService KeyStoreService { get; }

    private IToastMessage ToastMessage { get; }

    public KeyDetailsPageViewModel(
        INavigationService navigationService,
        IPageDialogService pageDialogService,
        IKeyStoreService keyStoreService,
        IToastMessage toastMessage)
        : base(navigationService, pageDialogService)
    {
        Title = Strings.KeyDetailsTitle;
        KeyStoreService = keyStoreService;
        ToastMessage = toastMessage;
    }

    [RelayCommand]
    private async void EditKey()
    {
        if (!Package.IsValid)
        {
            return;
        }

        // The dictionary key must match the query property name so the edit page receives this
        // same package object.
        var navParams = new Dictionary<string, object> { { "Package", Package } };
        await NavigationService.NavigateToAsync("EditKeyPage", navParams);
    }

    [RelayCommand]
    private async void DeleteKey()
    {
        if (!Package.IsValid)
        {
            return;
        }

        var action = await PageDialogService.DisplayActionSheetAsync(
            Strings.ConfirmDeleteKeyMessage,
            Strings.Cancel,
            Strings.Ok);
        // Any result other than Ok, including Cancel or a dismissed sheet, leaves the key
        // untouched.
        if (action != Strings.Ok)
        {
            return;
        }

        if (KeyStoreService.Remove(Package.KeyId))
        {
            // The toast is raised only after navigation completes, so it appears once the key list
            // is being shown.
            await NavigationService.NavigateToAsync("ManageKeysPage", null);
            ToastMessage.ShortAlert(Strings.KeyDeletedMessage);
        }
        else
        {
            await PageDialogService.DisplayAlertAsync(
                Strings.InvalidKeyDeletion,
                Strings.InvalidKeyDeletionMessage,
                Strings.Ok);
            await NavigateBack(null);
        }
    }

    [RelayCommand]
    private async void NavigateBackToManageKeysPage()
    {
        await NavigationService.NavigateToAsync("ManageKeysPage", null);
    }

    public void ClearState()
    {
        Package = new CentralEnrollmentPackage();
    }
}
