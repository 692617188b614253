/*
 * Lists stored enrollment packages and leads to their details. OnNavigatedTo reloads Keys from the
 * key store, most recently accessed first, and sets HasKeys and ShowNoKeysMessage as opposites.
 * ClearState sets both flags to false, hiding the list and the empty message until the next load.
 * Selecting an item sends it to the details page under the "Package" parameter.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Resources.AppStrings;
using IXVEVO.SureAdmin.Core.Models;
using Strings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;

namespace IXVEVO.Phone.BEAM.ViewModels;

public partial class ManageKeysPageViewModel : ViewModelBase
{
    private ObservableCollection<EnrollmentPackage> keys;

    public ObservableCollection<EnrollmentPackage> Keys
    {
        get => keys;
        set
        {
            // ObservableCollection compares by reference, so assigning a new collection always
            // raises the change, while reassigning the same instance does not.
            if (Equals(keys, value))
            {
                return;
            }

            keys = value;
            OnPropertyChanged();
        }
    }

    private bool hasKeys;

    public bool HasKeys
    {
        get => hasKeys;
        set
        {
            if (hasKeys == value)
            {
                return;
            }

            hasKeys = value;
            OnPropertyChanged();
        }
    }

    private bool showNoKeysMessage;

    public bool ShowNoKeysMessage
    {
        get => showNoKeysMessage;
        set
        {
            if (showNoKeysMessage == value)
            {
                return;
            }

            showNoKeysMessage = value;
            OnPropertyChanged();
        }
    }

    private IKeyStoreService KeyStoreService { get; }

    public ManageKeysPageViewModel(
        INavigationService navigationService,
        IPageDialogService pageDialogService,
        IKeyStoreService keyStoreService)
        : base(navigationService, pageDialogService)
    {
        Title = Strings.ManageKeyTitle;
        // Starts with an empty collection so bindings have a non-null list before the first load.
        Keys = new ObservableCollection<EnrollmentPackage>();
        KeyStoreService = keyStoreService;
    }

    [RelayCommand]
    private async void GoToDetails(EnrollmentPackage enrollmentPackage)
    {
        if (enrollmentPackage == null)
        {
            return;
        }

        var navParams = new Dictionary<string, object> { { "Package", enrollmentPackage } };
        await NavigationService.NavigateToAsync("KeyDetailsPage", navParams);
    }

    [RelayCommand]
    private async void NavigateBackToMainPage()
    {
        await NavigationService.NavigateToAsync("//MainPage", null);
    }

    public void OnNavigatedTo()
    {
        // For keys last accessed at 10:00 and 12:00, the 12:00 key comes first; a missing store
        // dictionary leaves Keys null.
        Keys = KeyStoreService.Keys?.Values.OrderByDescending(static k => k.LastAccessed).ToObservableCollection();
        // A null list counts as no keys, so the empty message is shown.
        HasKeys = Keys?.Count > 0;
        ShowNoKeysMessage = !HasKeys;
        // The busy flag is cleared only after Keys and both flags have been set.
        IsBusy = false;
    }

    public void ClearState()
    {
        HasKeys = false;
        ShowNoKeysMessage = false;
    }
}
