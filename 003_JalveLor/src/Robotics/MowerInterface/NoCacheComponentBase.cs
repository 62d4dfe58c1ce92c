using System;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Base for components that send to the mower through a required SendHelper.
    /// </summary>
    public abstract class NoCacheComponentBase
    {
        /// <summary>
        /// Gets the <see cref="SendHelper" /> instance.
        /// </summary>
        protected SendHelper SendHelper { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoCacheComponentBase" /> class.
        /// </summary>
        /// <param name="sendHelper">An instance of <see cref="SendHelper" /> to use when sending to the mower.</param>
        protected internal NoCacheComponentBase(SendHelper sendHelper)
        {
            // A null helper fails at construction instead of on the first send.
            SendHelper = sendHelper ?? throw new ArgumentNullException(nameof(sendHelper));
        }
    }
}
