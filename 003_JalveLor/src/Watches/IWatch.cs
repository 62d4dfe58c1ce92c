/*
 * Contract for one periodic watch on an IAlleZo device. It holds a Ralretra command with
 * arguments, an interval and a state, and raises events when a response arrives, or when the watch
 * pauses, resumes, fails or ends.
 */
using System;
using System.Collections.Generic;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Watches
{
    public interface IWatch
    {
        event EventHandler<RalretraElement> WatchResponseTriggered;
        event EventHandler WatchResumed;
        event EventHandler WatchPaused;
        event EventHandler<string> WatchFailed;
        event EventHandler WatchEnded;

        List<string> Arguments { get; set; }
        
        IAlleZo Device { get; }
        
        bool Enabled { get; }

        WatchModel WatchModel { get; }

        int Id { get; set; }
        
        int Interval { get; }
        
        bool IsEnded { get; }
        
        string Name { get; }
        
        string RalretraCommand { get; }
        
        WatchState WatchState { get; }

        void End();
        
        void Start(int interval);
    }
}
