/*
 * Binds the page to a view model passed into its constructor and passes page lifecycle events on
 * to it: appearing marks the model busy, navigating here calls its OnNavigatedTo, and navigating
 * away clears its state.
 */
using IXVEVO.Phone.BEAM.ViewModels;

namespace IXVEVO.Phone.BEAM.Views;

public partial class ManageKeysPage : ContentPage
{
	private readonly ManageKeysPageViewModel manageKeysPageViewModel;

	public ManageKeysPage(ManageKeysPageViewModel manageKeysPageViewModel)
	{
		InitializeComponent();
        this.manageKeysPageViewModel = manageKeysPageViewModel;
        // The field keeps the same instance used as BindingContext, so the lifecycle calls below
        // act on the object the page is bound to.
        BindingContext = manageKeysPageViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        manageKeysPageViewModel.IsBusy = true;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        manageKeysPageViewModel.OnNavigatedTo();
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        manageKeysPageViewModel.ClearState();
    }
}
