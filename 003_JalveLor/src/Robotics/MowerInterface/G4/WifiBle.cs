/*
 * Wraps Wi-Fi control on one node. Request methods format a command, send it through SendHelper,
 * and return either a reply field or whether the command was accepted. Saved access points are
 * read by first asking for their count and then requesting each index in turn. Asynchronous
 * results come in through HandleEvent: scan results are decoded into WifiScanResultEventArgs, and
 * connect outcomes are raised as ConnectSuccess with true or false.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Events;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class WifiBle : NoCacheComponentBase, IWifiBle, IEventComponent
    {
        /// <summary>
        /// Event command names matched in HandleEvent.
        /// </summary>
        private const string ScanResultValue = "ScanResult";
        private const string ConnectFailValue = "ConnectFail";
        private const string ConnectedValue = "Connected";

        private const string StartScanMessage = "Wifi.ScanStart()";
        private const string StopScanMessage = "Wifi.ScanStop()";
        private const string SubscribeAllEventsMessage = "Wifi.SubscribeAllEvents()";
        private const string GetAvailableMessage = "Wifi.GetAvailable()";
        private const string GetEnabledMessage = "Wifi.GetEnabled()";
        private const string SetEnabledMessage = "Wifi.SetEnabled(enabled:{0})";
        private const string GetNumberOfSavedAccessPointsMessage = "Wifi.GetNumberOfSavedAccessPoints()";
        private const string GetSavedAccessPointMessage = "Wifi.GetSavedAccessPointAscii(index:{0})";
        private const string RemoveAccessPointMessage = "Wifi.RemoveAccessPointAscii(ssid:{0})";
        private const string TryAddAccessPointMessage = "Wifi.TryAddAccessPointAscii(ssid:{0}, password:{1})";
        private const string GetConnectedAccessPointMessage = "Wifi.GetConnectedAccessPointAscii()";
        /// <summary>
        /// Field names read from command replies and scan events.
        /// </summary>
        private const string GetAvailableValue = "available";
        private const string GetEnabledValue = "enabled";
        private const string SsidValue = "ssid";
        private const string RssiValue = "rssi";
        private const string ChannelValue = "channel";
        private const string WifiAuthModeValue = "authmode";
        private const string NumberOfSavedAccessPointsValue = "numberOfSavedAccessPoints";

        private readonly IMowerNode _wifiNode;

        /// <summary>
        /// Raised for each ScanResult event. Its argument is null when the event carried no
        /// response or an SSID without a descriptive value.
        /// </summary>
        public event System.EventHandler<WifiScanResultEventArgs>? EventScanResult;
        /// <summary>
        /// Raised with false on ConnectFail and with true on Connected.
        /// </summary>
        public event System.EventHandler<bool>? ConnectSuccess;

        public WifiBle(IMowerNode wifiNode, SendHelper sendHelper) : base(sendHelper)
        {
            _wifiNode = wifiNode;
        }

        public async Task<bool> GetEnabled()
        {
            return await SendHelper.Get<bool>(GetEnabledMessage, GetEnabledValue, _wifiNode);
        }

        public async Task<bool> SetEnabled(bool enabled)
        {
            IResponse response = await SendHelper.ExecFunction(string.Format(SetEnabledMessage, enabled), _wifiNode);
            return !response.Failed;
        }

        public async Task<string?> GetConnectedAccessPoint()
        {
            return await SendHelper.Get<string>(GetConnectedAccessPointMessage, SsidValue, _wifiNode);
        }

        /// <summary>
        /// The ssid and password are formatted directly into the command text. The result only says
        /// whether that command was accepted.
        /// </summary>
        public async Task<bool> TryAddAccessPoint(string ssid, string password)
        {
            IResponse response = await SendHelper.ExecFunction(
                string.Format(TryAddAccessPointMessage, ssid, password), _wifiNode);
            return !response.Failed;
        }

        public async Task<bool> RemoveAccessPoint(string ssid)
        {
            IResponse response = await SendHelper.ExecFunction(string.Format(RemoveAccessPointMessage, ssid), _wifiNode);
            return !response.Failed;
        }

        public async Task<bool> GetAvailable()
        {
            return await SendHelper.Get<bool>(GetAvailableMessage, GetAvailableValue, _wifiNode);
        }

        /// <summary>
        /// Reads the count, then sends one request per index from 0. A count of zero or less gives
        /// an empty list, and a null SSID reply is added as a null entry rather than skipped.
        /// </summary>
        public async Task<List<string>?> GetAccessPoints()
        {
            var accessPoints = new List<string>();

            int numberOfAccessPoints = await GetNumberOfSavedAccessPoints();
            for (int i = 0; i < numberOfAccessPoints; i++)
            {
                string? accessPoint = await GetAccessPointByIndex(i);
                accessPoints.Add(accessPoint);
            }

            return accessPoints;
        }

        public async Task<string?> GetAccessPointByIndex(int i)
        {
            return await SendHelper.Get<string>(string.Format(GetSavedAccessPointMessage, i), SsidValue, _wifiNode);
        }

        public async Task<bool> ScanStart()
        {
            IResponse response = await SendHelper.ExecFunction(StartScanMessage, _wifiNode);
            return !response.Failed;
        }

        public async Task<bool> ScanStop()
        {
            IResponse response = await SendHelper.ExecFunction(StopScanMessage, _wifiNode);
            return !response.Failed;
        }

        public async Task<bool> SubscribeAllEvents()
        {
            IResponse response = await SendHelper.ExecFunction(SubscribeAllEventsMessage, _wifiNode);
            return !response.Failed;
        }

        /// <summary>
        /// Dispatches on the command name alone. The family is ignored, unknown commands do
        /// nothing, and connect events ignore the response payload.
        /// </summary>
        public void HandleEvent(string family, string command, IResponse? e = null)
        {
            switch (command)
            {
                case ScanResultValue:
                {
                    EventScanResult?.Invoke(this, GetScanResult(e));
                }
                    break;
                case ConnectFailValue:
                    ConnectSuccess?.Invoke(this, false);
                    break;
                case ConnectedValue:
                    ConnectSuccess?.Invoke(this, true);
                    break;
            }
        }

        private async Task<int> GetNumberOfSavedAccessPoints()
        {
            return await SendHelper.Get<int>(GetNumberOfSavedAccessPointsMessage, NumberOfSavedAccessPointsValue,
                    _wifiNode);
        }

        /// <summary>
        /// Builds scan event args from reply fields and keeps a default for any absent field: empty
        /// SSID, Low strength, channel 0 and Open auth.
        /// </summary>
        private WifiScanResultEventArgs? GetScanResult(IResponse? e)
        {
            if (e == null)
            {
                return null;
            }

            var ssid = string.Empty;
            WifiSignalStrength signalStrength = WifiSignalStrength.Low;
            var channel = 0;
            var authMode = WifiAuthMode.Open;

            if (e.TryGetValue(SsidValue, out ResponseValue ssidValue))
            {
                if (ssidValue.DescriptiveValue != null)
                {
                    // Trailing zero bytes are trimmed before decoding, so a four-byte array ending
                    // in two zero bytes keeps its first two bytes, and an all-zero array gives an
                    // empty SSID.
                    byte[] ssidBytes = (byte[]) ssidValue.TypedValue;
                    int lastByte = ssidBytes.Length - 1;
                    while (lastByte >= 0 && ssidBytes[lastByte] == 0)
                    {
                        lastByte--;
                    }

                    var strippedBytes = new byte[lastByte + 1];
                    System.Array.Copy(ssidBytes, strippedBytes, lastByte + 1);

                    // Encoding.Default depends on the runtime: it is UTF-8 on .NET Core and later,
                    // and the system ANSI code page on .NET Framework.
                    ssid = Encoding.Default.GetString(strippedBytes);
                }
                else
                {
                    return null;
                }
            }

            // RSSI in dBm is sorted into three levels. Because both comparisons are strict, -65 is
            // High, -75 is Medium, and -80 or lower is Low.
            if (e.TryGetValue(RssiValue, out ResponseValue rssi))
            {
                var signal = (sbyte) rssi.TypedValue;
                if (signal > -70)
                {
                    signalStrength = WifiSignalStrength.High;
                }
                else if (signal > -80)
                {
                    signalStrength = WifiSignalStrength.Medium;
                }
                else
                {
                    signalStrength = WifiSignalStrength.Low;
                }
            }

            if (e.TryGetValue(WifiAuthModeValue, out ResponseValue authModeValue))
            {
                // The value's text is parsed as a WifiAuthMode name or number, and Enum.Parse
                // throws if it matches neither.
                authMode =
                    (WifiAuthMode) System.Enum.Parse(typeof(WifiAuthMode), authModeValue.TypedValue.ToString() ?? string.Empty);
            }

            if (e.TryGetValue(ChannelValue, out ResponseValue channelValue))
            {
                channel = (byte) channelValue.TypedValue;
            }

            return new WifiScanResultEventArgs(ssid, signalStrength, channel, authMode);
        }
    }
}
