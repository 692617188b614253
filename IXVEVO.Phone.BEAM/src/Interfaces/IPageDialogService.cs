/*
 * Modal alerts and action sheets: the one-button alert returns nothing, the two-button overload
 * returns a bool, and the action sheet returns a string.
 */
namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string ok);
        Task<bool> DisplayAlertAsync(string title, string message, string ok, string cancel);
        Task<string> DisplayActionSheetAsync(
                 string title,
                 string cancel,
                 string destruction,
                 params string[] buttons
            );
    }
}
