using System;

namespace JalveLor.Robotics.MowerInterface.Events;

/// <summary>
/// The jog wheel was turned one step, clockwise or counterclockwise.
/// </summary>
public class JogWheelRotatedEventArgs : EventArgs
{
    public JogWheelRotatedEventArgs(bool clockwise)
    {
        Clockwise = clockwise;
    }

    public bool Clockwise { get; }
}
