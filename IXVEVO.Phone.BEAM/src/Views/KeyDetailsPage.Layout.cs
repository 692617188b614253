/*
 * Builds the key details page in code, binding the title, back button, Edit and Delete items and
 * caption/value rows to the view model; while IsBusy is true, a centered spinner overlays the
 * details, which stop taking input.
 */
using CommunityToolkit.Maui.Converters;
using IXVEVO.Phone.BEAM.ViewModels;

namespace IXVEVO.Phone.BEAM.Views;

/// <summary>
/// This page provides the functionality to display details of central enrollment package.
/// It includes a <see cref="KeyDetailsPageViewModel"/> as its binding context for UI elements.
/// </summary>
public partial class KeyDetailsPage : ContentPage
{
    /// <summary>
    /// The title in the shell's title view; the page realigns it on iOS.
    /// </summary>
    private Label TitleLabel;

    private void InitializeComponent()
    {
        var invertedBoolConverter = new InvertedBoolConverter();

        this.SetBinding(TitleProperty, nameof(KeyDetailsPageViewModel.Title));

        TitleLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        TitleLabel.SetBinding(Label.TextProperty, nameof(KeyDetailsPageViewModel.Title));
        Shell.SetTitleView(this, TitleLabel);

        var backButtonBehavior = new BackButtonBehavior();
        backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, nameof(KeyDetailsPageViewModel.NavigateBackToManageKeysPageCommand));
        backButtonBehavior.SetBinding(BackButtonBehavior.IsEnabledProperty, new Binding(nameof(KeyDetailsPageViewModel.IsBusy), converter: invertedBoolConverter));
        Shell.SetBackButtonBehavior(this, backButtonBehavior);

        var editItem = new ToolbarItem { Text = "Edit" };
        editItem.SetBinding(MenuItem.CommandProperty, nameof(KeyDetailsPageViewModel.EditKeyCommand));
        ToolbarItems.Add(editItem);

        var deleteItem = new ToolbarItem { Text = "Delete" };
        deleteItem.SetBinding(MenuItem.CommandProperty, nameof(KeyDetailsPageViewModel.DeleteKeyCommand));
        ToolbarItems.Add(deleteItem);

        var details = new VerticalStackLayout { Padding = new Thickness(16), Spacing = 12 };
        AddDetail(details, "Key name", "Package.KeyName");
        AddDetail(details, "Import channel", "Package.KeyImportChannelString");
        AddDetail(details, "Import date", "Package.ImportDateString");
        AddDetail(details, "Key ID", "Package.KeyId");
        AddDetail(details, "Expiration", "Package.KeyExpString");
        AddDetail(details, "Last accessed", "Package.LastAccessedString");
        AddDetail(details, "Azure AD revocation", "Package.AADRevocationEnabled");

        var scrollView = new ScrollView { Content = details };
        scrollView.SetBinding(IsEnabledProperty, new Binding(nameof(KeyDetailsPageViewModel.IsBusy), converter: invertedBoolConverter));
        scrollView.SetBinding(InputTransparentProperty, nameof(KeyDetailsPageViewModel.IsBusy));

        var activityIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(KeyDetailsPageViewModel.IsBusy));
        activityIndicator.SetBinding(IsVisibleProperty, nameof(KeyDetailsPageViewModel.IsBusy));

        var grid = new Grid();
        grid.Children.Add(scrollView);
        grid.Children.Add(activityIndicator);

        Content = grid;
    }

    private static void AddDetail(VerticalStackLayout layout, string caption, string path)
    {
        layout.Children.Add(new Label { Text = caption, FontAttributes = FontAttributes.Bold });

        var value = new Label();
        // The dotted path resolves against the inherited binding context, so "Package.KeyId" reads
        // Package and then its KeyId.
        value.SetBinding(Label.TextProperty, path);
        layout.Children.Add(value);
    }
}
