/*
 * Serves scripts with helpers whose file paths all resolve against the process's current
 * directory. SetWorkingDirectory changes that directory for the whole process, so it moves where
 * later GetAbsolutePath and ApplyConfiguration calls look. Sleeps wait on SleepCancellationToken,
 * so whoever sets that token can end a script's pauses.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using NLog;
using JalveLor.AlleZo;
using JalveLor.Cpms;
using JalveLor.Interfaces;

namespace JalveLor.RalretraScripting;

/// <summary>
/// The utilities given to scripts as ralretraUtils. Configurations are applied through the given
/// configuration handler; without one, ApplyConfiguration throws. There is no key store here, so
/// SetAuthenticationKey sets nothing and returns false.
/// </summary>
public class DefaultRalretraUtils : IRalretraUtils
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IConfigurationHandler _configurationHandler;

    /// <summary>
    /// Both dependencies are optional; without a port, SerialComPort stays null.
    /// </summary>
    public DefaultRalretraUtils(IConfigurationHandler configurationHandler = null, ISerialComPort serialComPort = null)
    {
        _configurationHandler = configurationHandler;
        SerialComPort = serialComPort;
    }

    public CancellationToken SleepCancellationToken { get; set; }

    public ISerialComPort SerialComPort { get; }

    public bool SetAuthenticationKey(string typeName, string value)
    {
        _logger.Warn($"No authentication key store, key of type {typeName} not set");
        return false;
    }

    public void ApplyConfiguration(string articleNumber)
    {
        if (_configurationHandler == null)
            throw new InvalidOperationException("No configuration handler to apply configuration " + articleNumber);
        // Article number "A1" resolves to "<current directory>/Configurations/A1.cfg"; a false
        // result from the handler becomes an exception.
        if (!_configurationHandler.ApplyConfigurationFromFile(GetAbsolutePath(Path.Combine("Configurations", articleNumber + ".cfg"))))
            throw new InvalidOperationException("Failed to apply configuration " + articleNumber);
    }

    public string ByteArrayToString(byte[] byteArray)
    {
        return CpmsScriptObject.ToRalretraString(byteArray);
    }

    public bool IsCOMPortPresent(string comName)
    {
        // Contains compares names ordinally, so "com3" does not match "COM3".
        return SerialPort.GetPortNames().Contains(comName);
    }

    public string GetAbsolutePath(string relativePath)
    {
        return Path.Combine(Directory.GetCurrentDirectory(), relativePath);
    }

    public void SetWorkingDirectory(string workingDirectory)
    {
        Directory.SetCurrentDirectory(workingDirectory);
    }

    public void SleepSeconds(float seconds)
    {
        // Cancelling SleepCancellationToken ends the wait early; WaitOne then returns without
        // throwing, so the script simply resumes.
        SleepCancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(seconds));
    }

    public string GetJalveLorVersion()
    {
        return typeof(DefaultRalretraUtils).Assembly.GetExtendedAssemblyInfo().Version;
    }
}
