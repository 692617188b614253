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
        // Each dialog is shown on the active shell, so a shell must be set up before any call.
        await Shell.Current.DisplayAlert(title, message, ok);
    }

    /// <inheritdoc />
    public async Task<bool> DisplayAlertAsync(string title, string message, string ok, string cancel)
    {
        return await Shell.Current.DisplayAlert(title, message, ok, cancel);
    }

    /// <inheritdoc />
    public async Task<string> DisplayActionSheetAsync(string title, string cancel, string ok,params string[] buttons)
    {
        // The action sheet returns the text of the button the user tapped.
        return await Shell.Current.DisplayActionSheet(title, cancel, ok, buttons);
    }
}
