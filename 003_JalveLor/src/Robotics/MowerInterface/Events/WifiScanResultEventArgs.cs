/*
 * Carries one scan result to event handlers as read-only values, set once in the constructor and
 * never changed.
 */
using System;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.Events;

/// <summary>
/// One access point found by a Wi-Fi scan.
/// </summary>
public class WifiScanResultEventArgs : EventArgs
{
    public WifiScanResultEventArgs(string ssid, WifiSignalStrength signalStrength, int channel, WifiAuthMode authMode)
    {
        Ssid = ssid;
        SignalStrength = signalStrength;
        Channel = channel;
        AuthMode = authMode;
    }

    public string Ssid { get; }

    public WifiSignalStrength SignalStrength { get; }

    /// <summary>
    /// The raw channel number as the scan reports it.
    /// </summary>
    public int Channel { get; }

    public WifiAuthMode AuthMode { get; }
}
