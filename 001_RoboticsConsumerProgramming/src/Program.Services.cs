using JalveLor.Interfaces;
using JalveLor.SerialComWrapper;
using Robotics.ConsumerProgramming.DemoMower;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Managers.Mac;
using Robotics.ConsumerProgramming.Managers.Windows;
using Robotics.ConsumerProgramming.Models;
using Robotics.ConsumerProgramming.Platforms.MacCatalyst;

namespace Robotics.ConsumerProgramming;

public static partial class Program
{
    /// <summary>
    /// Services that hold state for the whole app are singletons; those that navigate (through
    /// the circuit's NavigationManager) and those built on them are scoped to the window.
    /// </summary>
    static partial void AddServices(IServiceCollection services, IConfiguration configuration)
    {
        var backendUrl = configuration["BackendUrl"];
        T Backend<T>(IServiceProvider sp) => backendUrl == null
            ? ActivatorUtilities.CreateInstance<T>(sp)
            : ActivatorUtilities.CreateInstance<T>(sp, backendUrl);

        services.AddSingleton<ISettings>(_ => OperatingSystem.IsMacOS() ? new SettingsMac() : new SettingsWindows());
        services.AddSingleton<IComPortEnumerator>(_ => OperatingSystem.IsWindows() ? new WindowsComPortEnumerator()
            : OperatingSystem.IsMacOS() ? new ComportEnumeratorMac() : new NoComPortEnumerator());
        services.AddSingleton<HttpClient>();
        services.AddSingleton<AlleZoService>();
        services.AddSingleton<DemoMowerService>();
        services.AddSingleton<FirmwareUpdateService>();
        services.AddSingleton<CheckFirmwareService>();
        services.AddSingleton<KeepAliveService>();
        services.AddSingleton<BatteryWatchService>();
        services.AddSingleton(Backend<BundleService>);
        services.AddSingleton(Backend<CatalogService>);
        services.AddSingleton(Backend<MediaService>);
        services.AddSingleton(_ => new PingService(configuration["PingHost"] ?? backendUrl ?? ConsumerBackendApiBase.LiveUrl));

        services.AddScoped<NavigationService>();
        services.AddScoped<InternetAccessService>();
        services.AddScoped<MowerConnectionService>();
        services.AddScoped(Backend<StatisticService>);
        services.AddScoped<TestSuiteService>();
        if (OperatingSystem.IsMacOS())
        {
            services.AddScoped<MacUpdateManager>();
            services.AddScoped<IApplicationUpdateManager>(sp => sp.GetRequiredService<MacUpdateManager>());
        }
        else
        {
            services.AddScoped<WindowsUpdateManger>();
            services.AddScoped<IApplicationUpdateManager>(sp => sp.GetRequiredService<WindowsUpdateManger>());
        }
    }
}
