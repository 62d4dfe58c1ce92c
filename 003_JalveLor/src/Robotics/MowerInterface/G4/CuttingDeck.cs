
namespace JalveLor.Robotics.MowerInterface.G4;

/// <summary>
/// Cutting deck commands, all addressed to the front control board node.
/// </summary>
public class CuttingDeck : NoCacheComponentBase, ICuttingDeck
{
    // Get and set message pairs
    // We use new CuttingDeck message only since the old CuttingDeck message does not exist 
    private const string SetSerialNumberMessage = "CuttingDeckInfo.SetSerialNumber(serialNumber:{0})"; // This returns a console message under certain conditions (control deck already has a serial number)
    private const string GetSerialNumberMessage = "CuttingDeckInfo.GetSerialNumber()";

    private const string SetModelMessage = "CuttingDeckInfo.SetModel(deviceType:{0}, deviceVariant:{1})";
    private const string GetFairwayCuttingEnabledString = "FairwayCutting.GetEnabled()";
    private const string SetFairwayCuttingEnabledString = "FairwayCutting.SetEnabled(enabled:{0})";

    private const string GetFairwayCuttingAvailableMessage = "FairwayCutting.GetAvailable()"; 

    // response values
    private const string FairWayCuttingAvailableValue = "available";
    private const string FairWayCuttingEnabledValue = "enabled";
    private const string SerialNumberValue = "serialNumber";

    private readonly IMowerNode _controlBoardFrontNode;

    public CuttingDeck(SendHelper sendHelper, MowerNode controlBoardFrontNode)
        : base(sendHelper)
    {
        _controlBoardFrontNode = controlBoardFrontNode;
    }

    /// <summary>
    /// Gets the the Serial Number for the Cutting Disk as a string
    /// </summary>
    /// <param name="cached">Not used.</param>
    /// <returns></returns>
    public async Task<uint?> GetSerialNumber(bool cached)
    {
        var serialNoData = await SendHelper.Get<string>(GetSerialNumberMessage, SerialNumberValue,
            _controlBoardFrontNode);
        // null means the value could not be read. An empty or filler value means no serial has
        // been set yet and is reported as 0. Text that does not parse also gives null.
        if (serialNoData is null)
        {
            return null;
        }
        else if (serialNoData == string.Empty || serialNoData == "ÿÿÿÿÿÿÿÿÿ")
        {
            return 0;
        }
        else if (uint.TryParse(serialNoData, out var serialNo))
        {
            return serialNo;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Sets the the Serial Number for the Cutting Disk 
    /// </summary>
    /// <param name="serialNumber">Unsigned 32-bit integer</param>
    /// <returns></returns>
    public async Task<bool> SetSerialNumber(uint serialNumber)
    {
        // Values below 100000000 are rejected, so a serial must have at least nine digits. For
        // example, 99999999 returns false without sending anything.
        if (serialNumber < 100000000u)
        {
            return false;
        }
        // Passes 3000, where other calls use the default, to allow for the longer response time of
        // this write.
        var result = await SendHelper.ExecFunction(
            string.Format(SetSerialNumberMessage, serialNumber), _controlBoardFrontNode, 3000);

        return !result.Failed;
    }

    /// <summary>
    /// Sets the Model for the cutting Disk
    /// </summary>
    /// <param name="deviceType"></param>
    /// <param name="deviceVariant"></param>
    /// <returns></returns>
    public async Task<bool> SetModel(int deviceType, int deviceVariant)
    {
        var response = await SendHelper.ExecFunction(string.Format(SetModelMessage, deviceType, deviceVariant), _controlBoardFrontNode, 3000);

        return !response.Failed;
    }

    /// <summary>
    /// Checks if the cutting disk has Fairway Cutting enabled.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> GetFairwayCuttingEnabled()
    {
        return await SendHelper.Get<bool>(GetFairwayCuttingEnabledString,
            FairWayCuttingEnabledValue,
            _controlBoardFrontNode);
    }

    /// <summary>
    /// Enables or disables Fairway Cutting on the cutting disk.
    /// </summary>
    /// <param name="enabled">true or false.</param>
    /// <returns></returns>
    public async Task<bool> SetFairwayCuttingEnabled(bool enabled)
    {
        var response =
            await SendHelper.ExecFunction(
                string.Format(SetFairwayCuttingEnabledString, enabled ? 1 : 0),
                _controlBoardFrontNode);
        return !response.Failed;
    }

    /// <summary>
    /// Checks if the cutting disk has Fairway Cutting available.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> GetFairwayCuttingAvailable()
    {
        return await SendHelper.Get<bool>(GetFairwayCuttingAvailableMessage,
            FairWayCuttingAvailableValue,
            _controlBoardFrontNode);
    }

    /// <summary>
    /// Checks if the cutting disk supports the Fairway Cutting commands.
    /// </summary>
    /// <returns></returns>
    public Task<bool> GetFairwayCuttingExists()
    {
        // This checks the command table only and sends nothing, so a plain Task.FromResult is
        // enough.
        return Task.FromResult(SendHelper.CommandExists("FairwayCutting", "GetAvailable", _controlBoardFrontNode));
    }
}
