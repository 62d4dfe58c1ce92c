/*
 * Reports whether a protocol is connected and its model version.
 */
using JalveLor.Linking;
using JalveLor.Protocols;

namespace JalveLor.AlleZo
{
    public interface IProtocolConnector
    {
        bool IsConnected { get; }
        string ModelVersion { get; }
    }
}
