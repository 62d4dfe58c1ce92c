using Robotics.ConsumerProgramming.Managers;
using Robotics.DemoMower;
using JalveLor.AlleZo;
using Robotics.ConsumerProgramming.DemoMower.Models;
using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using Robotics.DemoMower.Models;


namespace Robotics.ConsumerProgramming.DemoMower;

/// <summary>
/// Provides DemoMower Service.
/// </summary>
public class DemoMowerService
{
    private readonly AlleZoService _alleZoService;

    public DemoMowerService(AlleZoService alleZoService)
    {
        _alleZoService = alleZoService;

        // Command-line arguments are scanned in order, and the first one that creates a DemoMower
        // ends the scan.
        var args = Environment.GetCommandLineArgs();
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            var nextArg = i + 1 < args.Length ? args[i + 1] : null;

            switch (arg)
            {
                case "--useDemoMower":
                    // This argument needs to be followed by a supported modelid (--useDemoMower P005)
                    if (nextArg != null && ModelMapper.TryMapModel(nextArg, out var belbevexMowerModel))
                    {
                        this.DemoMower = new(belbevexMowerModel, null);
                    }
                    break;

                case "--lowBatteryTest":
                    // This argument needs to be followed by battery level (--lowBatteryTest 45)
                    this.DemoMower = new(new P005(), null);
                    // Convert.ToByte(null) gives 0. A non-numeric value or a value over 255 throws
                    // and fails service construction.
                    this.DemoMower.MowerModel.Battery.BatteryLevel = Convert.ToByte(nextArg);
                    // Fire-and-forget: the simulation runs in the background, and any exception it
                    // throws is not observed.
                    RunBatterySimulation();
                    break;
            }

            // Exit loop if DemoMower is initialized
            if (DemoMower != null) { break; }
        }
    }

    /// <summary>
    /// Gets the Wrapper for the DemoMower.
    /// </summary>
    public Robotics.DemoMower.DemoMower DemoMower { get; }

    /// <summary>
    /// Gets a value indicating whether DemoMower is available.
    /// </summary>
    public bool Available => this.DemoMower != null;

    /// <summary>
    /// Callers should check Available first, because this method throws when no demo mower was
    /// configured.
    /// </summary>
    public async Task<AlleZoConnectionStatus> OpenDemoMowerAsync()
    {
        if (this.DemoMower == null)
        {
            throw new InvalidOperationException("Trying to call OpenDemoMowerAsync without a valid DemoMower");
        }

        // Init the Ralretra definition manager to load media.ralretra
        await this.DemoMower.PreloadRalretraDefinitionsAsync();

        // Open the Serial IO normally (same as if a physical mower was connected)
        return await _alleZoService.OpenAlleZoAsync(this.DemoMower.SerialIo);
    }

    /// <summary>
    /// Simulation of the battery. Will run every 500 ms and drain the battery to 45% and then stop.
    /// </summary>
    private void RunBatterySimulation()
    {
        Task.Run(async () =>
        {
            // Counts down one level every 500 ms until the level reaches 45. A start at or below
            // 45 does nothing, for example 50 stops after five steps.
            while (this.DemoMower.MowerModel.Battery.BatteryLevel > 45)
            {
                this.DemoMower.MowerModel.Battery.BatteryLevel--;
                Console.Write(this.DemoMower.MowerModel.Battery.BatteryLevel);
                await Task.Delay(500);
            }
            return;
        });
    }
}
