/*
 * Watches platform connectivity changes and confirms real internet access with a ping. When access
 * is lost it navigates to the no-internet page, and when access returns it navigates back to the
 * previous page. Tracking starts in the constructor and stops on Dispose.
 */
using Microsoft.Maui.Networking;
using Robotics.ConsumerProgramming.Helpers;

namespace Robotics.ConsumerProgramming.Managers;

public class InternetAccessService : IDisposable
{
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    private readonly NavigationService _navigationService;
    private readonly PingService _pingService;
    
    /// <summary>
    /// Holds the last access level seen, so change events that repeat the same level are ignored.
    /// </summary>
    private NetworkAccess _latestNetworkStatus = NetworkAccess.Unknown;

    public InternetAccessService(NavigationService navigationService, PingService pingService)
    {
        _navigationService = navigationService;
        _pingService = pingService ?? throw new ArgumentNullException(nameof(pingService));

        StartTrackInternetConnection();
        _logger.Info($"{nameof(InternetAccessService)} started with connection profiles: {string.Join(", ", Connectivity.ConnectionProfiles)}. Internet connection: {HasInternetConnection()}");
    }

    public async Task<bool> HasInternetConnection()
    {
        // Returns true only when the platform reports Internet and the host ping also succeeds.
        // The ping is skipped otherwise.
        var hasInternet = Connectivity.NetworkAccess == NetworkAccess.Internet;
        if (hasInternet)
        {
            hasInternet = await _pingService.PingHostAsync();    
        }
        return hasInternet;
    }

    public void StartTrackInternetConnection()
    {
        // Removing the handler before adding it keeps a single subscription when this method is
        // called more than once.
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        Connectivity.ConnectivityChanged += OnConnectivityChanged;
        _latestNetworkStatus = Connectivity.Current.NetworkAccess;
    }

    public void StopTrackInternetConnection()
    {
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        // Reset to Unknown so that the next start records the current level afresh.
        _latestNetworkStatus = NetworkAccess.Unknown;
    }

    public void Dispose()
    {
        StopTrackInternetConnection();
    }

    private async void OnConnectivityChanged(object _, ConnectivityChangedEventArgs e)
    {
        if (e.NetworkAccess == _latestNetworkStatus)
            return;

        _latestNetworkStatus = e.NetworkAccess;

        if (await HasInternetConnection())
        {
            _logger.Info("Internet connection established");
            // Returns to the URI last pushed onto the navigation stack.
            _navigationService.NavigateBack();
        }
        else
        {
            _logger.Warn("Internet connection lost");
            _navigationService.NavigateTo(NavigationUriHelper.NoInternetPage);
        }
    }
}
