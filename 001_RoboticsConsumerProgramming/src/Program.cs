using JalveLor.Interfaces;
using JalveLor.SerialComWrapper;
using Robotics.ConsumerProgramming.Components;
using Robotics.ConsumerProgramming.DemoMower;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Managers.Mac;
using Robotics.ConsumerProgramming.Managers.Windows;
using Robotics.ConsumerProgramming.Models;
using Robotics.ConsumerProgramming.Platforms.MacCatalyst;

namespace Robotics.ConsumerProgramming;

/// <summary>
/// Start of the app: hosts its Blazor components in ASP.NET Core with interactive server
/// rendering, so one browser window is one circuit (in place of the MAUI window).
/// Settings: BackendUrl (the consumer backend the catalog, bundle, media and statistics services
/// call; their own default when unset) and PingHost (the host whose answer proves internet access;
/// the backend when unset). The demo mower arguments are read by DemoMowerService.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Serve Blazor's script and wwwroot from the build output in any environment, not only once published.
        builder.WebHost.UseStaticWebAssets();
        AddServices(builder.Services, builder.Configuration);
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();

        var app = builder.Build();
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
        app.Run();
    }

    /// <summary>
    /// Services that hold state for the whole app are singletons; those that navigate (through
    /// the circuit's NavigationManager) and those built on them are scoped to the window.
    /// </summary>
    public static void AddServices(IServiceCollection services, IConfiguration configuration)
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
