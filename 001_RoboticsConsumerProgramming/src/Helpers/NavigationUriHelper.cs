/*
 * Route strings that are passed to NavigationService.NavigateTo. MacUpdateManager navigates to
 * MacUpdateAvailablePage when it finds a newer version.
 */
namespace Robotics.ConsumerProgramming.Helpers
{
    public static class NavigationUriHelper
    {
        public static string HomePage = "/";
        public static string LowBatteryPage = "/lowbattery";
        public static string MowerConnectedPage = "/connected";
        public static string NoInternetPage = "/no-internet";

        public static string MacUpdateAvailablePage = "/mac-update-available";

        public static string WindowsUpdateAvailablePage = "/windows-update-available";
    }
}
