using System;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.NativeAttributes.Models;
using JalveLor.RalretraParser;
using System.Threading.Tasks;
using CancellationToken = System.Threading.CancellationToken;
using JalveLor.Protocols.Creators;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// A single connected device, offering open and close, sending commands, reading and writing
    /// attributes, and events.
    /// </summary>
    public interface IAlleZo
    {
        event EventHandler<ILinkable> LinkChanged;
        event EventHandler<RalretraResponseEventArgs> ResponseReceived;
        event EventHandler<string> RalretraDefinitionMissing;
        event EventHandler<string> SendFailed;
        event EventHandler<ResponseTimedOutArgs> ResponseTimedOut;
        event EventHandler<ResponseNotOkArgs> ResponseNotOkReceived;
        event EventHandler<IProtocol> ProtocolChanged;
        event EventHandler<AlleZoConnectionStatus> ConnectionStatusChanged;
        event EventHandler<ProtocolEventArgs> AlleZoEventReceived;
        event EventHandler<ProtocolLogEventArgs> AlleZoLogEventReceived;
        
        ILinkable Link { get; }
        
        ILinkHost LinkHost { get; }
        
        IProtocol Protocol { get; }
        
        AlleZoConnectionStatus ConnectionStatus { get; }
        
        /// <summary>
        /// Setting this turns the IAutoDetectConnected watch on or off for this device.
        /// </summary>
        bool UseAutoDetectConnected { get; set; }
        
        string ModelName { get; }
        
        /// <summary>
        /// Gives the default response timeout in milliseconds for sends that do not pass their own.
        /// </summary>
        int ResponseTimeout { get; set; }
        
        /// <summary>
        /// The connection string is the string that is used to connect to the device. It gives insight into the currently open link,
        /// but is unsupported to use as a mean to open links.
        /// Example:
        /// COM11[115,200][8,None,One]
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// This is the synchronous connect method that is being used by the server-side.
        /// </summary>
        AlleZoConnectionStatus Open(ProtocolCreator creator = null);
        
        Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator creator, CancellationToken cancel);
        Task<AlleZoConnectionStatus> OpenAsync(CancellationToken cancel);
        Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator protocolFactory, CancellationToken cancel, INodeConnectFilter nodeConnectFilter);
        
        void Close();
        
        void EnableAutoDetectConnected();
        
        void DisableAutoDetectConnected();
        
        /// <summary>
        /// A locked auto-detect keeps its current state while enable or disable calls are made,
        /// until it is unlocked.
        /// </summary>
        void LockAutoDetectConnected();
        
        void UnlockAutoDetectConnected();
        
        /// <summary>
        /// With the cache enabled, events are queued so that AwaitEvent can return an event that
        /// arrived before it was called.
        /// </summary>
        void EnableEventCache();
        
        void DisableEventCache();

        /// <summary>
        /// Checks if it is possible to execute the given message on this device. Will return true even if the device is buzy.
        /// </summary>
        bool CanExecute(string message, bool validateParameters = false);

        /// <summary>
        /// Blocks for up to timeoutMs, which is 300 by default, and uses the loaded model when
        /// model is null.
        /// </summary>
        RalretraElement Send(string message, int timeoutMs = 300, bool silent = false, RalretraModel model = null);
        
        /// <summary>
        /// Returns immediately with an id and calls receivedAction once the response arrives.
        /// </summary>
        int Send(string message, Action<RalretraElement> receivedAction);
        
        int Send(string message, Action<RalretraElement> receivedAction, uint linkId, RalretraModel model = null);
        
        Task<RalretraElement> SendAsync(string message, CancellationToken cancel, int timeoutMs = 300, bool silent = false,
            RalretraModel model = null, uint? linkId = null);

        /// <summary>
        /// Waits for the named event, and clearing the cache first drops any stale queued events.
        /// </summary>
        RalretraElement AwaitEvent(string eventName, int timeoutMs, bool clearEventCacheQueue = false);
        
        /// <summary>
        /// Sending and waiting happen in one call, so an event that arrives right after the send is
        /// not missed.
        /// </summary>
        RalretraElement SendAndAwaitEvent(string message, string eventName, int timeoutMs, bool clearEventCacheQueue = false);

        /// <summary>
        /// Gives the attributes matching filter as a JSON string, and AttributeMode picks Normal,
        /// Native or both.
        /// </summary>
        string GetAttributes(string filter, AttributeMode attributeMode = AttributeMode.All);
        NativeAttributeGetResult GetAttributes(string filter, int timeout, bool silent);
        
        bool SetAttributes(string jsonAttributes, AttributeMode attributeMode = AttributeMode.All,
            NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set);

        /// <summary>
        /// Call this pair around a firmware update, WillBegin before it starts and DidEnd once it
        /// has finished.
        /// </summary>
        void FirmwareUpdateWillBegin();
        void FirmwareUpdateDidEnd();
    }
}
