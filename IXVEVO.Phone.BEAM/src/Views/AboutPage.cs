/*
 * Binds the about page to its injected view model and switches ContentFrame's visual state on each
 * resize.
 */
using IXVEVO.Phone.BEAM.ViewModels;

namespace IXVEVO.Phone.BEAM.Views;

public partial class AboutPage : ContentPage
{
	public AboutPage(AboutPageViewModel aboutPageViewModel)
	{
		InitializeComponent();
		BindingContext = aboutPageViewModel;
		SizeChanged += (sender, args) =>
		{
			// A square size counts as Portrait.
			string state = Width > Height ? "Landscape" : "Portrait";
			VisualStateManager.GoToState(ContentFrame, state);
		};
	}
}
