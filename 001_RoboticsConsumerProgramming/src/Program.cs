using Robotics.ConsumerProgramming.Components;

namespace Robotics.ConsumerProgramming;

/// <summary>
/// Start of the app: hosts its Blazor components in ASP.NET Core with interactive server
/// rendering, so one browser window is one circuit (in place of the MAUI window).
/// Settings: BackendUrl (the consumer backend the catalog, bundle, media and statistics services
/// call; their own default when unset) and PingHost (the host whose answer proves internet access;
/// the backend when unset). The demo mower arguments are read by DemoMowerService.
/// </summary>
public static partial class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        AddServices(builder.Services, builder.Configuration);
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();

        var app = builder.Build();
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
        app.Run();
    }

    /// <summary>
    /// Registers the app's services (Program.Services.cs).
    /// </summary>
    static partial void AddServices(IServiceCollection services, IConfiguration configuration);
}
