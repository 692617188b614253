using IXVEVO.Phone.BEAM.Interfaces;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// A wrapper class for MAUI dialog management
/// </summary>
public class PageDialogService: IPageDialogService
{
    /// <inheritdoc />
    public async Task DisplayAlertAsync(string title, string message, string ok)
    {
        // Shell.Current is cast to Page, so each dialog is shown on the active shell and assumes a
        // shell has been set up before any call.
        await ((Page) Shell.Current).DisplayAlert(title, message, ok);
    }

    /// <inheritdoc />
    public async Task<bool> DisplayAlertAsync(string title, string message, string ok, string cancel)
    {
        return await ((Page) Shell.Current).DisplayAlert(title, message, ok, cancel);
    }

    /// <inheritdoc />
    public async Task<string> DisplayActionSheetAsync(string title, string cancel, string ok,params string[] buttons)
    {
        // The action sheet returns the text of the button the user tapped.
        return await ((Page) Shell.Current).DisplayActionSheet(title, cancel, ok, buttons);
    }
}
