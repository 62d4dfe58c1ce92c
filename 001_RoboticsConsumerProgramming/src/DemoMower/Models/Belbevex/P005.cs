using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using Robotics.DemoMower.Models;

namespace Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;

/// <summary>
/// Model for Belbevex P005 Demo Mower.
/// </summary>
public sealed class P005 : MowerModelBase
{
    /// <summary>
    /// Demo model for P005. Device type 29 with any variant maps to the "Belbevex_P0.05" media
    /// folder.
    /// </summary>
    public P005()
    {
        this.UniqueName = "Belbevex - P005";
        
        // Fill all model with hardware information
        this.System.SerialNumber = 777702904;
        this.System.DeviceType = 29;
        this.System.DeviceVariant = 4;
        this.SecurityCode = "K7Q2M9X4B8T3";

        // Main and Wifi-BLE are the only nodes, so node lookups by any other name fail.
        this.Nodes = new List<NodeModel>
        {
            new(40, "Main", "40.12_Main-App-P005_73.2", NodeName.Unknown, null, new(20, 17)),
            new(51, "Wifi-BLE", "51.1_Wifi-BLE-App_73.2", NodeName.Unknown, null, new(20, 21)),

        };
    }
}
