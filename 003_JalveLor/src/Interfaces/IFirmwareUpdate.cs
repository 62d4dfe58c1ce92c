/*
 * Update callbacks handed to scripts: requests to run or skip an update, then notifications of
 * start, progress, messages, skip, failure and completion.
 */
using JalveLor.Bundle;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.RalretraScripting;
using JalveLor.TestSuite;

namespace JalveLor.Interfaces
{
    public interface IFirmwareUpdate
    {
        bool SoftwareUpdate(string fileName, SoftwareType softwareType);
        bool SkipSoftwareUpdate(string reason, SoftwareType softwareType);
        void SoftwareUpdateCompleted();
        void SoftwareUpdateFailed(string message);
        void SoftwareUpdateMessage(string message);
        void SoftwareUpdateProgress(int progress);
        void SoftwareUpdateSkipped(SoftwareType softwareType, string message);
        void SoftwareUpdateWillBegin(SoftwareType softwareType, string fileName, uint size);
        /// <summary>
        /// Same as SoftwareUpdateWillBegin, but the software type is given as a string.
        /// </summary>
        void SoftwareUpdateWillBeginEx(string softwareType, string fileName, uint size);
    }
}
