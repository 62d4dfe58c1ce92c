/*
 * Jog wheel component raising rotation and press events via IEventComponent; SubscribeToEvents and
 * SetTestMode return success as Task<bool>.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Events;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface IJogWheel : IEventComponent
    {
        event EventHandler<JogWheelRotatedEventArgs> JogWheelRotated;
        event EventHandler<JogWheelPressedEventArgs> JogWheelPressed;

        Task<bool> SubscribeToEvents();

        Task<bool> SetTestMode(bool testModeEnabled);
    }
}
