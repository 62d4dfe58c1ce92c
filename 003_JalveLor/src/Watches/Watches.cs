/*
 * Keeps the watches that poll devices, gives each an Id, and passes their successful responses on
 * to subscribers, recording them when asked. The Add methods and AddBroadcastEvent register a
 * watch and subscribe to its response event, while Remove and Clear unsubscribe it before dropping
 * it. Record first builds column headers from the out parameters each active watch selects and
 * hands them to the Recorder, then sets Recording. From then on, each Ok response is stored in the
 * Recorder under its watch's Id before it is forwarded.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Watches;

public class Watches : IWatches
{
    private readonly List<IWatch> _items = new();
    private readonly IRalretraElementLookup _lookup;
    private readonly List<string> _argumentsList = new();
    private readonly IAlleZo _defaultDevice;
    private bool _recording;

    public Watches(IAlleZo alleZo, IRalretraElementLookup lookup)
    {
        _defaultDevice = alleZo;
        _lookup = lookup;
        Recorder = new WatchRecorder();
    }

    public event EventHandler? RecordingStarted;

    public event EventHandler? RecordingStopped;

    public event EventHandler<RalretraElement>? WatchResponseTriggered;

    public event PropertyChangedEventHandler? PropertyChanged;

    public WatchRecorder Recorder { get; }

    public bool Recording
    {
        get => _recording;
        private set
        {
            // Setting the same value returns early, so calling Record again does not raise
            // RecordingStarted or PropertyChanged a second time.
            if (value == _recording) return;
            _recording = value;
            if (_recording) RecordingStarted?.Invoke(this, new EventArgs());
            else RecordingStopped?.Invoke(this, new EventArgs());
            OnPropertyChanged();
        }
    }

    public int Count => _items.Count;

    IEnumerator<IWatch> IEnumerable<IWatch>.GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable)_items).GetEnumerator();
    }

    public IWatch Add(string ralretraCommand, IAlleZo device, int interval = 500)
    {
        // A null device falls back to the device given to the constructor.
        var watch = new Watch(ralretraCommand, device ?? _defaultDevice, null, interval);
        // Id is one past the highest Id in use, so the first watch gets 0; PopulateArgumentList puts
        // it in column headers.
        watch.Id = NextId();
        _items.Add(watch);
        watch.WatchResponseTriggered += WatchOnWatchResponseTriggered;
        return watch;
    }

    public IWatch Add(string ralretraCommand, IAlleZo device, string nodeName, int interval = 500)
    {
        // Unlike the other overload, this one passes the device as given, with no fallback to the
        // default device.
        var watch = new Watch(ralretraCommand, device, nodeName, interval);
        watch.Id = NextId();
        _items.Add(watch);
        watch.WatchResponseTriggered += WatchOnWatchResponseTriggered;
        return watch;
    }

    public IWatch? AddBroadcastEvent(string name, string ralretraCommand, JalveLor.Linking.INode node)
    {
        // Broadcast watches are deduplicated by "node:name": node A and name Reset give "A:Reset",
        // and a repeat call returns the existing watch without restarting it.
        var nodeAndName = node.Name! + ":" + name;
        var existing = _items.FirstOrDefault(w => w.Name == nodeAndName);
        if (existing == null)
        {
            var event_ = new BroadcastEventWatch(nodeAndName, ralretraCommand, node);
            event_.End();
            event_.Start(event_.Interval);
            event_.Id = NextId();
            _items.Add(event_);
            event_.WatchResponseTriggered += WatchOnWatchResponseTriggered;
            return event_;
        }
        
        return existing;
    }

    public void Remove(IWatch watch)
    {
        // Unsubscribing stops this watch's responses from reaching subscribers or the recorder,
        // but the watch itself is not ended.
        watch.WatchResponseTriggered -= WatchOnWatchResponseTriggered;
        _items.Remove(watch);
    }

    public string ToJson()
    {
        return SerializeEnabledWatches();
    }

    public string SerializeEnabledWatches()
    {
        // This is done to abstract away the Watch datastructure from the serialized version
        // such that the consumer is not dependent on the details of how a Watch is stored.
        return WatchModels.FromWatches(_items).ToJson();
    }

    public void Clear()
    {
        // Clears headers and unsubscribes every watch, but does not end the watches or change
        // Recording or the Recorder.
        _argumentsList.Clear();
        foreach (var watch in _items) watch.WatchResponseTriggered -= WatchOnWatchResponseTriggered;
        _items.Clear();
    }

    public void EndAll()
    {
        foreach (var watch in _items)
        {
            // Same effect as StopAll: End is called on each watch.
            watch.End();
        }
    }

    public void RestartAll()
    {
        foreach (var watch in _items)
        {
            // Each watch restarts at its own stored Interval, including watches that were ended.
            watch.Start(watch.Interval);
        }
    }

    public void StopAll()
    {
        foreach (var watch in _items)
        {
            watch.End();
        }
    }

    public void Record()
    {
        // Headers are built only here, so a watch added after Record gets no column, although its
        // Ok responses are still recorded under its Id.
        PopulateArgumentList();
        Recorder.AddHeaders(_argumentsList);
        Recording = true;
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void WatchOnWatchResponseTriggered(object? sender, RalretraElement? ralretraElement)
    {
        // A null response or one that is not Ok is dropped: it is neither recorded nor forwarded.
        if (ralretraElement is { ResponseResult: JalveLor.RalretraParser.ResponseResult.Ok })
        {
            // The entry is keyed by the watch's Id, as its column headers are.
            if (Recording) Recorder.AddEntry(((IWatch)sender!).Id, ralretraElement.OutParameters);
            FireWatchResponseTriggered(sender, ralretraElement);
        }
    }

    private void FireWatchResponseTriggered(object? sender, RalretraElement? e)
    {
        WatchResponseTriggered?.Invoke(sender, e);
    }

    private int NextId()
    {
        // Ids are the highest Id plus one, not Count, so Ids 0 and 3 give 4. Once the highest-Id
        // watch is removed, its Id can be handed out again.
        return _items.Count == 0 ? 0 : _items.Max(w => w.Id) + 1;
    }

    private void PopulateArgumentList()
    {
        _argumentsList.Clear();
        foreach (var watchItem in _items)
        {
            // Each watch's command is resolved through the lookup to learn its out parameters. An
            // unresolved command (NoRalretraElement) or an ended watch adds no headers.
            var el = _lookup.StringToRalretraElement(watchItem.Device, watchItem.RalretraCommand);
            if (el is NoRalretraElement || watchItem.IsEnded) continue;

            // Only out parameters listed in the watch's Arguments become columns, named "parameter
            // Id", such as "temp 2" for parameter temp on watch 2. Columns follow the order of the
            // watch list, then the element's parameters.
            foreach (var (name, _) in el.OutParameters)
                if (watchItem.Arguments.Contains(name))
                    _argumentsList.Add($"{name} {watchItem.Id}");
        }
    }
}
