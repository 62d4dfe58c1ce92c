/*
 * Holds a watch's enabled flag and text, and raises StateChanged only when Enabled actually
 * changes; setting Text raises nothing.
 */
namespace JalveLor.Watches;

public class WatchState
{
    public event EventHandler StateChanged;

    public bool Enabled
    {
        get => _enabled;
        set
        {
            if (value == _enabled) return;
            _enabled = value;
            FireStateChanged();
        }
    }

    public string Text { get; set; }

    protected virtual void FireStateChanged()
    {
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    #region Private Members

    /// <summary>
    /// A new state starts enabled.
    /// </summary>
    private bool _enabled = true;

    #endregion Private Members
}
