using System.Collections.Generic;
using System.Linq;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Contains a response from the mower.
    /// </summary>
    public class Response : Dictionary<string, ResponseValue>, IResponse
    {
        /// <summary>
        /// Gets or sets whether the response had any errors.
        /// </summary>
        public bool Failed { get; set; }
    }
}
