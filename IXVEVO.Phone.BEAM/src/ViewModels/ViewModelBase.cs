using CommunityToolkit.Mvvm.ComponentModel;
using IXVEVO.Phone.BEAM.Interfaces;
using Serilog;

namespace IXVEVO.Phone.BEAM.ViewModels
{
    /// <summary>
    /// Base class for all the ViewModel classes in this application. It provides common
    /// functionality such as a reference to page dialog service, etc.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Gets the PageDialogService instance.
        /// </summary>
        protected IPageDialogService PageDialogService { get; }

        /// <summary>
        /// Gets the NavigationService instance.
        /// </summary>
        protected INavigationService NavigationService { get; }


        [ObservableProperty]
        private string? title;

        /// <summary>
        /// Gets or sets a value indicating whether the ViewModel is busy processing a task. Helps with UI blocking.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotBusy))]
        private bool isBusy;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        /// <param name="navigationService">The <see cref="INavigationService"/> instance.</param>
        /// <param name="pageDialogService">The <see cref="IPageDialogService"/> instance.</param>
        public ViewModelBase(INavigationService navigationService, IPageDialogService pageDialogService)
        {
            PageDialogService = pageDialogService;
            NavigationService = navigationService;
        }

        public bool IsNotBusy => !IsBusy;

        /// <summary>
        /// When going back fails, for example on an empty back stack, it falls back to the absolute
        /// MainPage route with the same parameters. A second failure is only logged, so callers
        /// never receive an exception.
        /// </summary>
        protected async Task NavigateBack(Dictionary<string, object> parameters = null)
        {
            try
            {
                await NavigationService.GoBackAsync(parameters);
            }
            catch (Exception ex)
            {
                // Going back to main page as back stack may be empty or not accessible.
                try
                {
                    Log.Logger.Error(ex, "{Stacktrace}", ex.StackTrace);
                    await NavigationService.NavigateToAsync("//MainPage", parameters);
                }
                catch (Exception ex2)
                {
                    Log.Logger.Error(ex2, "{Stacktrace}", ex2.StackTrace);
                }

            }
        }

        /// <summary>
        /// Thin wrapper so derived view models can raise an alert without touching
        /// PageDialogService directly.
        /// </summary>
        protected async Task DisplayAlert(string title, string message, string cancelButton)
        {
            await PageDialogService.DisplayAlertAsync(title, message, cancelButton);
        }
    }
}
