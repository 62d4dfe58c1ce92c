/*
 * Send outcomes: None is 0, and Ok, Timeout, IOException and AnyException follow as 1 to 4.
 */
using System.IO.Ports;
using System.IO;
using System.Threading;

using JalveLor.AlleZo;

namespace JalveLor.Handheld
{
    public enum SendStatus {
        None = 0,
        Ok,
        Timeout,
        IOException,
        AnyException
    }
}
