/*
 * Route-based page navigation, with optional parameters passed forward or back.
 */
namespace IXVEVO.Phone.BEAM.Interfaces;

public interface INavigationService
{
    Task NavigateToAsync(string route, IDictionary<string,object>? parameters = null);
    
    Task GoBackAsync(IDictionary<string, object>? parameters = null);

    Task GoBackToRoot();
}
