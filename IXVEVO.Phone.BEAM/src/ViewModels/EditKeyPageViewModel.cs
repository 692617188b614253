/*
 * Lets the user rename the key of a stored enrollment package. The package arrives as a navigation
 * query parameter, and OnNavigatedTo copies its name into KeyName for editing. SaveKey trims the
 * name and rejects it if it is blank, unchanged, or already used by another stored key; otherwise
 * it writes the package back to the key store under its KeyId and returns to KeyDetailsPage.
 * Cancel returns to the same page with the package reloaded from the store.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using AppStrings = IXVEVO.Phone.BEAM.Resources.AppStrings;
using IXVEVO.Phone.BEAM.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace IXVEVO.Phone.BEAM.ViewModels;

[QueryProperty(nameof(Package), nameof(Package))]
public partial class EditKeyPageViewModel : ViewModelBase
{
    /// <summary>
    /// Set through the QueryProperty attribute. It must be assigned before OnNavigatedTo, which
    /// reads its KeyName without a null check.
    /// </summary>
    [ObservableProperty]
    private CentralEnrollmentPackage package = null!;
    [ObservableProperty]
    public string keyName = null!;
    [ObservableProperty]
    private bool isButtonEnabled;

    public EditKeyPageViewModel(
        INavigationService navigationService,
        IPageDialogService pageDialogService,
        IKeyStoreService keyStoreService,
        IToastMessage toastMessage)
        : base(navigationService: navigationService, pageDialogService: pageDialogService)
    {
        this.Title = AppStrings.Strings.EditKeyTitle;
        this.KeyStoreService = keyStoreService;
        this.ToastMessage = toastMessage;
        this.IsButtonEnabled = false;
    }

    /// <summary>
    /// The setter also raises ShowKeyNameError, so the error's visibility changes whenever the
    /// message changes.
    /// </summary>
    public string InValidKeyError
    {
        get
        {
            return this.invalidKeyError;
        }
        set
        {
            if (string.Equals(invalidKeyError, value, StringComparison.Ordinal))
                return;
            invalidKeyError = value;
            this.OnPropertyChanged(nameof(this.ShowKeyNameError));
            this.OnPropertyChanged(nameof(this.InValidKeyError));
        }
    }

    public bool ShowKeyNameError
    {
        get
        {
            return !string.IsNullOrEmpty(this.InValidKeyError);
        }
    }

    private IKeyStoreService KeyStoreService { get; }
    private IToastMessage ToastMessage { get; }

    private string invalidKeyError;

    [RelayCommand]
    private async void Cancel(BorderlessEntry entry)
    {
        await this.HideKeyboard(entry);

        // Sends the copy reloaded from the store by KeyId, not the in-memory Package.
        Dictionary<string, object> navigationParameters = new Dictionary<string, object>
        {
            { nameof(Package), this.KeyStoreService.Get(Package?.KeyId)}
        };

        // Use relative routing to navigate back
        await this.NavigationService.NavigateToAsync("KeyDetailsPage", navigationParameters);
    }

    private bool SaveKeyCanExecute()
    {
        // Example: if the stored name is "Home", the input " Home " trims to "Home" and is
        // rejected, while "Work" passes.
        return !string.IsNullOrEmpty(this.KeyName) && !string.IsNullOrWhiteSpace(this.KeyName)
            && this.KeyName.Trim() != this.Package?.KeyName;
    }

    [RelayCommand]
    private async void SaveKey(BorderlessEntry entry)
    {
        await this.HideKeyboard(entry);

        if (!this.SaveKeyCanExecute())
            return;

        // The trimmed value is both saved and checked for duplicates, so both see the same text.
        this.KeyName = this.KeyName.Trim();

        // The duplicate check runs only after the unchanged-name check, so the package's own
        // current name never reaches it.
        if (!this.IsKeyNameValid(this.KeyName))
        {
            this.InValidKeyError = AppStrings.Strings.DuplicateKeyNameError;
            return;
        }

        Package.KeyName = this.KeyName;
        this.KeyStoreService.Set(Package?.KeyId, Package);

        Dictionary<string, object> navigationParameters = new Dictionary<string, object>
            {
                { nameof(Package), Package}
            };

        // On successful save, navigate back to KeyDetailsPage
        await this.NavigationService.NavigateToAsync("KeyDetailsPage", navigationParameters);
        // The toast appears only after the navigation call has completed.
        this.ToastMessage.LongAlert(AppStrings.Strings.KeyUpdatedMessage);
    }

    private async Task HideKeyboard(BorderlessEntry entry, CancellationToken token = default)
    {
        await entry.HideKeyboardAsync(token);
    }
    public void OnNavigatedTo()
    {
        this.KeyName = this.Package.KeyName;
        this.IsBusy = false;
    }

    private bool IsKeyNameValid(string keyName)
    {
        return !this.KeyStoreService.ContainsKeyWithKeyName(keyName);
    }
    public void ClearState()
    {
        this.Package = new CentralEnrollmentPackage();
        this.KeyName = string.Empty;
        // Clearing the message also hides the error, because ShowKeyNameError is derived from it.
        this.InValidKeyError = string.Empty;
    }
}
