using System;
using System.Collections.Generic;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Contains a mower error message.
    /// </summary>
    public class MowerMessage
    {
        /// <summary>
        /// Gets or sets the time the error message was saved on the mower.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public uint Code { get; set; }

        /// <summary>
        /// Gets or sets the severity level of the error code.
        /// </summary>
        public MessageSeverity Severity { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public int LatitudeTenthsMicroDegrees { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public int LongitudeTenthsMicroDegrees { get; set; }

        /// <summary>
        /// Gets the latitude as decimal degrees.
        /// </summary>
        public double Latitude => LatitudeTenthsMicroDegrees / 10000000f;

        /// <summary>
        /// Gets the longitude as decimal degrees.
        /// </summary>
        public double Longitude => LongitudeTenthsMicroDegrees / 10000000f;

        /// <summary>
        /// Gets a list of other error messages linked to this error, if any.
        /// </summary>
        public List<MowerMessage> LinkedErrors { get; set; } = [];
    }
}
