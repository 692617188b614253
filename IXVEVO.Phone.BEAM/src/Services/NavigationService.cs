/*
 * Turns route strings and optional parameters into Shell.Current.GoToAsync calls.
 */
using IXVEVO.Phone.BEAM.Interfaces;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// Navigates through the app's Shell.
/// </summary>
public class NavigationService : INavigationService
{
    /// <inheritdoc />
    public Task NavigateToAsync(string route, IDictionary<string, object>? parameters = null)
    {
        // With no parameters, the overload without a dictionary is used, so the target receives no
        // query data.
        return parameters is null
            ? Shell.Current.GoToAsync(route)
            : Shell.Current.GoToAsync(route, parameters);
    }

    /// <inheritdoc />
    public Task GoBackAsync(IDictionary<string, object>? parameters = null)
    {
        return NavigateToAsync("..", parameters);
    }

    /// <inheritdoc />
    public Task GoBackToRoot()
    {
        // The absolute // route resets the navigation stack to MainPage, whereas ".." pops only
        // one page.
        return Shell.Current.GoToAsync("//MainPage");
    }
}
