/*
 * Decides whether a mower needs a firmware update by running a check-firmware Python method
 * shipped inside a bundle. The constructor builds one PythonScriptHandler wired to the device
 * object from AlleZoService. It also exposes a shared CheckFirmwareResult to scripts under the
 * name ralretraCheckFirmwareResult. RunBundle extracts a bundle, points the working directories at
 * its folder and calls Run. Run loads the named script, executes the method and returns the result
 * object the script filled in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IronPython.Runtime.Exceptions;
using NLog;
using JalveLor.Bundle;
using JalveLor.TestSuite;
using JalveLor.RalretraScripting;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Models;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.Zip;

namespace Robotics.ConsumerProgramming.Managers;

public class CheckFirmwareService
{
    private readonly ISettings _settings;
    private readonly IRalretraUtils _ralretraUtils;
    private readonly PythonScriptHandler _scriptHandler;
    /// <summary>
    /// A single instance lives as long as the service, and Run clears and returns this same object.
    /// As a result, a result obtained earlier changes when Run is called again.
    /// </summary>
    private readonly CheckFirmwareResult _checkFirmwareResult = new();
    private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

    public CheckFirmwareService(
        AlleZoService alleZoService,
        BundleService bundleService,
        ISettings settings)
    {
        _settings = settings;

        var alleZo = alleZoService.GetAlleZo();
        _ralretraUtils = new DefaultRalretraUtils();
        _scriptHandler = new PythonScriptHandler();

        // Scripts report their findings by setting fields on this object under that variable name.
        var vars = new Dictionary<string, object>
        {
            { "ralretraCheckFirmwareResult", _checkFirmwareResult }
        };

        _scriptHandler.Init(
            new List<string>(),
            vars,
            alleZo,
            new ConsoleBuffer(),
            null!,
            null,
            new TestRunner(alleZo, new TestCaseStatisticsCollector(), null),
            _ralretraUtils,
            null,
            null,
            null,
            null,
            null,
            alleZo.LinkHost,
            null,
            null,
            null,
            null,
            null,
            false,
            null);

        // SettingsWindows returns null here, so with those settings no search path is added.
        if (_settings.GetPythonLibDirectoryPath() is not null)
        {
            _scriptHandler.AddSearchPath(_settings.GetPythonLibDirectoryPath());
            _logger.Trace("CheckFirmwareService: Added " + _settings.GetPythonLibDirectoryPath() + " as a search path in PythonScriptHandler");
        }
    }

    public CheckFirmwareResult RunBundle(string bundleFile, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(bundleFile))
        {
            _logger.Error("Failed to check firmware, file: " + bundleFile + " does not exist.");
            return new CheckFirmwareResult
            {
                Failed = true,
                FirmwareNeedUpdate = false
            };
        }

        // The extracted bundle is used through the try below, and CleanUp in its finally runs
        // whether the check returns or throws.
        var bundle = new RalretraBundle(new ZipBundle(), _settings.GetFirmwareDirectoryPath());
        bundle.ExtractAndOpen(bundleFile, false);

        _scriptHandler.WorkingDirectory = bundle.ArchiveFolder;
        // The current directory is saved so the utilities' working directory is put back after the
        // check, even when Run throws.
        var currentDirectory = Directory.GetCurrentDirectory();
        try
        {
            _ralretraUtils.SetWorkingDirectory(bundle.ArchiveFolder);

            return Run(bundle.CheckFirmwareInfo.File, bundle.CheckFirmwareInfo.Method, cancellationToken);
        }
        finally
        {
            _ralretraUtils.SetWorkingDirectory(currentDirectory);
            bundle.CleanUp();
        }
    }

    public CheckFirmwareResult Run(string scriptFile, string methodName, CancellationToken cancellationToken = default)
    {
        // A bare name gets empty parentheses appended, so check becomes check() and is executed as
        // a call. A name already ending in ')' is used unchanged.
        var methodWithParanthesis = (methodName.EndsWith(")")) ? methodName : methodName + "()";

        _checkFirmwareResult.Clear();
        // These are pessimistic defaults: unless the script changes them, the result reports a
        // failure and a needed update. A cancelled check also returns these values.
        _checkFirmwareResult.Failed = true;
        _checkFirmwareResult.FirmwareNeedUpdate = true;
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var results = _scriptHandler.LoadScriptFile(scriptFile);
            cancellationToken.ThrowIfCancellationRequested();

            // A script that fails to load yields a fresh result reporting no update needed, rather
            // than the shared object.
            if (results.Result == ScriptResult.Error)
                return new CheckFirmwareResult()
                {
                    Failed = true,
                    FirmwareNeedUpdate = false
                };

            _scriptHandler.ExecuteMethod(methodWithParanthesis);
        }
        catch (OperationCanceledException)
        {
            // After termination, the shared result is returned with whatever the script had set
            // before it was stopped.
            try
            {
                _scriptHandler?.Terminate("Cancellation requested for firmware check");
            }
            catch (SystemExitException) {} // Expected when terminating
        }

        return _checkFirmwareResult;
    }
}
