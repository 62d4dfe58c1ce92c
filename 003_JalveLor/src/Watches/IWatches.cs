/*
 * Read-only collection of IWatch items that adds, removes and bulk-controls watches, records
 * through a WatchRecorder, serializes to JSON and has its own response event.
 */
using System;
using System.Collections.Generic;
using JalveLor.Linking;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Watches
{
    public interface IWatches : IReadOnlyCollection<IWatch>
    {
        event EventHandler RecordingStarted;
        event EventHandler RecordingStopped;
        event EventHandler<RalretraElement> WatchResponseTriggered;

        WatchRecorder Recorder { get; }
        
        bool Recording { get; }

        IWatch Add(string ralretraCommand, IAlleZo device, int interval);
        
        /// <summary>
        /// Broadcast-event watches take a name and an INode instead of a device and interval.
        /// </summary>
        IWatch AddBroadcastEvent(string name, string ralretraCommand, INode node);
        
        string ToJson();
        
        void Clear();
        
        void EndAll();
        
        void Remove(IWatch watch);
        
        void RestartAll();
        
        void StopAll();
    }
}
