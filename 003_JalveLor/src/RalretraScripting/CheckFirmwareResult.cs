/*
 * Holds the outcome of a firmware check: flags for failure and for a needed update, plus lists of
 * outdated board ids and public messages filled in while the check runs.
 */
using System.Collections.Generic;
using JalveLor.Robotics.Models.PublicMessage;

namespace JalveLor.RalretraScripting;

public class CheckFirmwareResult
{
    private readonly List<string> _outdatedBoards = new();
    private readonly List<PublicMessage> _publicMessages = new();
    public IList<string> OutdatedBoards => _outdatedBoards;
    public List<PublicMessage> PublicMessages => _publicMessages;
    public bool FirmwareNeedUpdate { get; set; }
    public bool Failed { get; set; }

    public void AddOutdatedBoard(string boardId)
    {
        _outdatedBoards.Add(boardId);
    }

    public void AddPublicMessage(PublicMessage message)
    {
        _publicMessages.Add(message);
    }

    /// <summary>
    /// Empties both lists but leaves Failed and FirmwareNeedUpdate unchanged; callers set those
    /// separately.
    /// </summary>
    public void Clear()
    {
        _outdatedBoards.Clear();
        _publicMessages.Clear();
    }
}
