/*
 * Backs an About page with a version label, a localized description and a command that navigates
 * back, using the navigation and dialog services handed to the base class.
 */
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Resources.AppStrings;
using Microsoft.Maui.ApplicationModel;

namespace IXVEVO.Phone.BEAM.ViewModels
{
    public partial class AboutPageViewModel : ViewModelBase
    {
        /// <summary>
        /// No separator is inserted, so any spacing must come from the resource string.
        /// </summary>
        public string Version => Strings.Version + VersionTracking.CurrentVersion;

        public string AppDescription => Strings.AppDescription;

        public AboutPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService) : base(navigationService, pageDialogService)
        {
            Title = Strings.About;
        }

        /// <summary>
        /// The toolkit generates a NavigateBackToMainPageCommand property from this method for
        /// binding.
        /// </summary>
        [RelayCommand]
        private async void NavigateBackToMainPage()
        {
            await NavigationService.NavigateToAsync("..");
        }
    }
}
