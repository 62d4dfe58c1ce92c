/*
 * Software updater contract: Update takes firmware info and a device, while progress (an int),
 * messages and failures arrive as events.
 */
using System;
using JalveLor.Bundle;
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    internal interface ISoftware
    {
        event EventHandler<int> Progress;
        event EventHandler<string> Message;
        event EventHandler<string> UpdateFailed;
        void Update(FirmwareInfo firmwareInfo, IAlleZo alleZo);
    }
}
