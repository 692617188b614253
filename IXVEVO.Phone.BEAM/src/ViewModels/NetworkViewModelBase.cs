/*
 * Abstract base for view models that need connectivity. It stores the injected IConnectivity and
 * exposes HasNetworkAccess, which is true only for full Internet access, so local or constrained
 * access counts as offline.
 */
using System.Diagnostics.CodeAnalysis;
using IXVEVO.Phone.BEAM.Interfaces;
using Microsoft.Maui.Networking;

namespace IXVEVO.Phone.BEAM.ViewModels;

public abstract class NetworkViewModelBase : ViewModelBase
{
    protected IConnectivity Connectivity { get; }

    public NetworkViewModelBase(INavigationService navigationService, IPageDialogService pageDialogService, IConnectivity connectivity)
        : base(navigationService, pageDialogService)
    {
        Connectivity = connectivity;
    }

    protected bool HasNetworkAccess => Connectivity.NetworkAccess == NetworkAccess.Internet;
}
