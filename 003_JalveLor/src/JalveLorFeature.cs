using NLog;
using System.Runtime.CompilerServices;
using JalveLor.Format;

namespace JalveLor;

/// <summary>
/// Process-wide feature switches. Every setter logs the new value at Info level, even when that
/// value has not changed.
/// </summary>
public static class JalveLorFeature
{
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// NOTE that to be able to disable this feature we also needed to ensure all UNIT test doesn't require using the RALRETRA iron python libraries.
    /// This feature update was added to ensure this library functions when the iron python dependencies are disabled (as in the new RALRETRA app).
    /// 
    /// default value is false; Enabling this value is required to enable the plc and robotic link layers in the newer RALRETRA app because python dependencies were removed in the system-update 192.
    /// 
    /// This was added so that we could easily test that there are no iornpython dependancies remaining in JalveLor and other libraries.
    /// </summary>
    private static bool _ironPythonStreamsNull = false;
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public static bool IronPythonStreamsNull
    {
        get { return _ironPythonStreamsNull; }
        set
        {
            _ironPythonStreamsNull = value;
            LogPropertyChange(value);
        }
    }

    //default value is "true" 
    private static bool _allowMultipleOutstandingRequests = true;
    /// <summary>
    /// Defaults to true.
    /// </summary>
    public static bool AllowMultipleOutstandingRequests
    {
        get { return _allowMultipleOutstandingRequests; }
        set
        {
            _allowMultipleOutstandingRequests = value;
            LogPropertyChange(value);
        }
    }

    //default value is "false"
    private static bool _allowMultipleCallsToOpenAsync = false;
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public static bool AllowMultipleCallsToOpenAsync
    {
        get { return _allowMultipleCallsToOpenAsync; }
        set
        {
            _allowMultipleCallsToOpenAsync = value;
            LogPropertyChange(value);
        }
    }

    //default value set to "true"
    private static bool _roboticsOnlyLinkLayerCommandsOnRoot = true;
    /// <summary>
    /// Defaults to true.
    /// </summary>
    public static bool RoboticsOnlyLinkLayerCommandsOnRoot
    {
        get { return _roboticsOnlyLinkLayerCommandsOnRoot; }
        set
        {
            _roboticsOnlyLinkLayerCommandsOnRoot = value;
            LogPropertyChange(value);
        }
    }

    /// <summary>
    /// Defaults to false.
    /// </summary>
    private static bool _autoReconnectLinkNode = false;
    public static bool AutoReconnectLinkNode
    {
        get { return _autoReconnectLinkNode; }
        set
        {
            _autoReconnectLinkNode = value;
            LogPropertyChange(value);
        }
    }

    private static AttributeJsonFormat _defaultAttributeJsonFormat = AttributeJsonFormat.V1;
    /// <summary>
    /// Defaults to V1.
    /// </summary>
    public static AttributeJsonFormat DefaultAttributeJsonFormat
    {
        get { return _defaultAttributeJsonFormat; }
        set
        {
            _defaultAttributeJsonFormat = value;
            LogPropertyChange(value);
        }
    }

    /// <summary>
    /// Ralretra messages are sent frequently, so it is reasonable to log them at a higher-than-default rate
    /// </summary>
    private static LogLevel _ralretraMessageLogLevel = LogLevel.Info;
    /// <summary>
    /// Defaults to Info.
    /// </summary>
    public static LogLevel RalretraMessageLogLevel
    {
        get { return _ralretraMessageLogLevel; }
        set
        {
            _ralretraMessageLogLevel = value;
            LogPropertyChange(value);
        }
    }

    private static bool _redactSensitiveDataFromLogs = false;
    /// <summary>
    /// Defaults to false. This setter's own log line reports the value as it is.
    /// </summary>
    public static bool RedactSensitiveDataFromLogs
    {
        get { return _redactSensitiveDataFromLogs; }
        set
        {
            _redactSensitiveDataFromLogs = value;
            LogPropertyChange(value);
        }
    }

    /// <summary>
    /// CallerMemberName supplies the property name, which is why each setter passes only the value.
    /// </summary>
    private static void LogPropertyChange<T>(T value, [CallerMemberName] string propertyName = null)
    {
        if (propertyName == null)
        {
            return;
        }

        // initialized to nameof(JalveLorFeature), but since this is a static class we can just use the string literal
        _logger.Info($"{"JalveLorFeature"}: {propertyName} was set to {value}");
    }
}
