/*
 * Provides the board identity queries shared by the component types: serial number, board type,
 * production time, boot and application version strings, and a combined identifier. Every query
 * goes straight through SendHelper to the node given in the primary constructor. Methods are
 * virtual, and MainBoardComponent overrides them to add a second node as a fallback.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;

namespace JalveLor.Robotics.MowerInterface.G4.Components;

public abstract class ComponentBoardBase(IMowerNode mowerNode, SendHelper sendHelper) : NoCacheComponentBase(sendHelper), IComponentInfo
{
    /// <summary>
    /// The request messages are paired with the response keys read from them. The boot and
    /// application messages share the swVersionString key.
    /// </summary>
    private const string GetSerialNumberMessage = "HwInfo.GetSerialNumber()";
    private const string SwInfoForApplicationMessage = "SwInfo.GetSwVersionStringAppl()";
    private const string SwInfoForBootMessage = "SwInfo.GetSwVersionStringBoot()";
    private const string BoardIdMessage = "HwInfo.GetBoardType()";
    private const string ProductionTimeMessage = "HwInfo.GetProductionTime()";
    private const string SoftwareVersionMessage = "LinkManager.GetVersionString()";
    private const string SerialNumberValue = "serialNumber";
    private const string SwInfoForApplicationValue = "swVersionString";
    private const string SoftwareVersionValue = "swVersion";
    private const string SwInfoForBootValue = "swVersionString";
    private const string BoardIdValue = "boardType";
    private const string ProductionTimeValue = "productionTime";

    protected IMowerNode MowerNode { get; } = mowerNode;

    public string GetNodeName() => MowerNode.Name;

    public int GetNodeType() => MowerNode.Type;

    /// <summary>
    /// The serial arrives as a string and is parsed as UInt32, then widened to UInt64. Null,
    /// non-numeric text or a number above 4294967295 all yield null.
    /// </summary>
    public virtual async Task<UInt64?> GetSerialNumber(bool cached = true)
        => UInt32.TryParse(await SendHelper.Get<string?>(GetSerialNumberMessage, SerialNumberValue, MowerNode), out uint result) ? (UInt64?)result : null;

    public virtual async Task<Version?> GetBoardId(bool cached = true)
        => await SendHelper.Get<Version?>(
            BoardIdMessage,
            BoardIdValue,
            MowerNode
        );

    /// <summary>
    /// The production time is converted to UTC before it is returned. Null stays null.
    /// </summary>
    public virtual async Task<DateTime?> GetProductionDate(bool cached = true)
        => (await SendHelper.Get<DateTime?>(
            ProductionTimeMessage,
            ProductionTimeValue,
            MowerNode, null
        ))?.ToUniversalTime();

    public virtual async Task<string?> GetBootSoftwareType(bool cached = true)
        => await SendHelper.GetString(SwInfoForBootMessage, SwInfoForBootValue, MowerNode);

    public virtual async Task<string?> GetSoftwareVersion(bool cached = true)
        => await SendHelper.Get<string?>(
            SwInfoForApplicationMessage,
            SwInfoForApplicationValue,
            MowerNode
        );

    /// <summary>
    /// Returns false when the version string contains boot in any letter case and true when it does
    /// not. It returns null when no string came back.
    /// </summary>
    public virtual async Task<bool?> IsBootValid(bool cached = true)
        => !(await SendHelper.GetString(SoftwareVersionMessage, SoftwareVersionValue, MowerNode, null, false))?.ToLower().Contains("boot");

    public virtual async Task<string?> GetUId()
    {
        var productionTime = await GetProductionDate();
        var serialNumber = await GetSerialNumber();
        if (productionTime == null || serialNumber == null)
            return null;

        // The identifier is the serial number followed by the production date in the u format,
        // yyyy-MM-dd HH:mm:ssZ. Serial 12345 gives 12345 directly followed by that date text. The
        // result is null if either part is missing.
        return $"{serialNumber}{productionTime.Value:u}";
    }
}
