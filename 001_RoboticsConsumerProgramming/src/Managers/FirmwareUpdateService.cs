/*
 * Runs firmware updates on the connected device through a library updater built over the device
 * handle from AlleZoService, and turns the updater's events into a numbered list of
 * ProgrammingItem rows for display. The public notification methods forward each callback to the
 * updater's matching Fire method. The private handlers react to the updater's begin, progress,
 * completed and skipped events by adding or changing rows and then calling UpdateProgress.
 * SoftwareUpdate wraps the blocking Execute call with auto-detect disabled and with begin and end
 * notifications on AlleZoService. GetProgress returns the same live list that the handlers change.
 */
using Robotics.ConsumerProgramming.Models;
using JalveLor;
using JalveLor.FirmwareUpdate;
using JalveLor.Interfaces;

namespace Robotics.ConsumerProgramming.Managers;

public class FirmwareUpdateService : IFirmwareUpdate, IDisposable
{
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

    private readonly JalveLor.FirmwareUpdate.SoftwareUpdate _softwareUpdate;
    private readonly AlleZoService _alleZoService;
    /// <summary>
    /// Rows are kept in event order, and each row's number is its one-based position when it was
    /// added. Progress and completed events change the last row.
    /// </summary>
    private List<ProgrammingItem> _programmingItems = new();

    public FirmwareUpdateService(AlleZoService alleZoService)
    {
        _alleZoService = alleZoService;
        _softwareUpdate = new JalveLor.FirmwareUpdate.SoftwareUpdate(_alleZoService.GetAlleZo(), null);
        // The handlers attached here stay attached until Dispose detaches them.
        _softwareUpdate.SoftwareUpdateWillBegin += OnSoftwareUpdateWillBegin;
        _softwareUpdate.SoftwareUpdateWillBeginEx += OnSoftwareUpdateWillBeginEx;
        _softwareUpdate.SoftwareUpdateProgress += OnSoftwareUpdateProgress;
        _softwareUpdate.SoftwareUpdateCompleted += OnSoftwareUpdateCompleted;
        _softwareUpdate.SoftwareUpdateSkipped += OnSoftwareUpdateSkipped;
    }

    /// <summary>
    /// Must be assigned before any update event arrives, because every handler invokes it without a
    /// null check.
    /// </summary>
    public Action UpdateProgress { get; set; }

    public IReadOnlyCollection<ProgrammingItem> GetProgress() => _programmingItems;

    private void OnSoftwareUpdateSkipped(object sender, SwSkipArgs e)
    {
        // A skipped step gets its own row with no step name and is shown as finished at 100. With
        // two rows already present, it becomes row 3.
        var newInstallation = new ProgrammingItem(_programmingItems.Count + 1, null)
        {
            Progress = 100
        };
        _programmingItems.Add(newInstallation);
        UpdateProgress.Invoke();
    }

    private void OnSoftwareUpdateCompleted(object sender, EventArgs e)
    {
        // Assumes a begin or skip event has already added a row, since Last() on an empty list
        // throws InvalidOperationException.
        _programmingItems.Last().Progress = 100;
        UpdateProgress.Invoke();
    }

    private void OnSoftwareUpdateProgress(object sender, int e)
    {
        // The value from the event replaces the last row's progress as is.
        _programmingItems.Last().Progress = e;
        UpdateProgress.Invoke();
    }

    private void OnSoftwareUpdateWillBeginEx(object sender, SwUpdateArgsEx e)
    {
        // Unlike the non-Ex handler, this one adds a row even when a row with the same file name
        // already exists.
        var newInstallation = new ProgrammingItem(_programmingItems.Count + 1, e.FileName);
        _programmingItems.Add(newInstallation);
        UpdateProgress.Invoke();
    }


    private void OnSoftwareUpdateWillBegin(object? sender, SwUpdateArgs e)
    {
        // A repeated begin event for a file already listed adds no row and sends no notification.
        if (_programmingItems.Any(item => item.StepName == e.FileName))
        {
            return;
        }
        var newInstallation = new ProgrammingItem(_programmingItems.Count + 1, e.FileName);
        _programmingItems.Add(newInstallation);
        UpdateProgress.Invoke();
    }

    bool IFirmwareUpdate.SoftwareUpdate(string fileName, SoftwareType softwareType)
    {
        // This call sits before the try, so if disabling throws, the finally block does not run.
        _alleZoService.DisableAutoDetectConnected();
        try
        {
            _alleZoService.FirmwareUpdateWillBegin();
            // Blocks until the update ends and returns its outcome; any exception is logged and
            // reported as false rather than rethrown.
            return _softwareUpdate.Execute(fileName, softwareType, 240u);
        }
        catch (Exception e)
        {
            _logger.Error(e);
            return false;
        }
        finally
        {
            // Runs after success, failure and exception alike, and ends the update notification
            // before auto-detection is turned back on.
            _alleZoService.FirmwareUpdateDidEnd();
            _alleZoService.EnableAutoDetectConnected();
        }
    }

    void IFirmwareUpdate.SoftwareUpdateCompleted()
    {
        _softwareUpdate.FireSoftwareUpdateCompleted();
    }

    public void SoftwareUpdateFailed(string message)
    {
        _softwareUpdate.FireSoftwareUpdateFailed(message);
    }

    public void SoftwareUpdateMessage(string message)
    {
        _softwareUpdate.FireSoftwareUpdateMessage(message);
    }

    public void SoftwareUpdateProgress(int progress)
    {
        _softwareUpdate.FireSoftwareUpdateProgress(progress);
    }

    public void SoftwareUpdateSkipped(SoftwareType softwareType, string message)
    {
        _softwareUpdate.FireSoftwareUpdateSkipped(new SwSkipArgs { Message = message, SoftwareType = softwareType });
    }

    public void SoftwareUpdateWillBegin(SoftwareType softwareType, string fileName, uint size)
    {
        _softwareUpdate.FireSoftwareUpdateWillBegin(new SwUpdateArgs
        {
            FileName = fileName, ImageSize = size, SoftwareType = softwareType
        });
    }


    public void SoftwareUpdateWillBeginEx(string softwareType, string fileName, uint size)
    {
        _softwareUpdate.FireSoftwareUpdateWillBeginEx(new SwUpdateArgsEx
        {
            FileName = fileName, ImageSize = size, SoftwareType = softwareType
        });
    }

    public bool SkipSoftwareUpdate(string reason, SoftwareType softwareType)
    {
        // Always returns true after forwarding the skip.
        _softwareUpdate.FireSoftwareUpdateSkipped(new SwSkipArgs { Message = reason, SoftwareType = softwareType });
        return true;
    }

    public void Dispose()
    {
        // Detaches the same five handlers attached in the constructor, so the updater no longer
        // calls into this object.
        _softwareUpdate.SoftwareUpdateWillBegin -= OnSoftwareUpdateWillBegin;
        _softwareUpdate.SoftwareUpdateWillBeginEx -= OnSoftwareUpdateWillBeginEx;
        _softwareUpdate.SoftwareUpdateProgress -= OnSoftwareUpdateProgress;
        _softwareUpdate.SoftwareUpdateCompleted -= OnSoftwareUpdateCompleted;
        _softwareUpdate.SoftwareUpdateSkipped -= OnSoftwareUpdateSkipped;
    }
}
