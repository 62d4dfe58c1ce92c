using System;

namespace JalveLor.Robotics.MowerInterface.Events;

/// <summary>
/// The jog wheel was pressed.
/// </summary>
public class JogWheelPressedEventArgs : EventArgs
{
}
