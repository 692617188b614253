/*
 * Shows short or long toast notifications through the CommunityToolkit.Maui Toast API, both at the
 * same text size.
 */
using CommunityToolkit.Maui.Alerts;
using IXVEVO.Phone.BEAM.Interfaces;

namespace IXVEVO.Phone.BEAM.Services;

/// <inheritdoc />
public class ToastMessage : IToastMessage
{
    private const CommunityToolkit.Maui.Core.ToastDuration SHORT_DURATION =
        CommunityToolkit.Maui.Core.ToastDuration.Short;

    private const CommunityToolkit.Maui.Core.ToastDuration LONG_DURATION =
        CommunityToolkit.Maui.Core.ToastDuration.Long;

    /// <inheritdoc />
    public void ShortAlert(string message)
    {
        // The third argument, 14, is the text size.
        Toast.Make(message, SHORT_DURATION, 14).Show();
    }

    /// <inheritdoc />
    public void LongAlert(string message)
    {
        Toast.Make(message, LONG_DURATION, 14).Show();
    }
}
