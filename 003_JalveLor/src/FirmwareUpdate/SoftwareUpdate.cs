/*
 * Runs one firmware update from a hex file. It reads the file into a FirmwareInfo, picks the
 * update class for the requested type, relays that class's progress, message and failure events
 * under its own names, and runs and times the update synchronously. Both exceptions and the update
 * class's UpdateFailed event can set the captured didFail flag. The result is returned and logged
 * to the optional statistics collector, and on success it is announced after a 2 s delay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.HexReader;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.FirmwareUpdate
{
    public class SoftwareUpdate
    {
        /// <summary>
        /// May be null, in which case logging is skipped.
        /// </summary>
        private readonly ITestCaseStatisticsCollector _testCaseStatisticsCollector;

        public SoftwareUpdate(IAlleZo alleZo, ITestCaseStatisticsCollector? testCaseStatisticsCollector = null)
        {
            _alleZo = alleZo;
            _testCaseStatisticsCollector = testCaseStatisticsCollector;
        }

        public event EventHandler<int> SoftwareUpdateProgress;
        public event EventHandler<string> SoftwareUpdateMessage;
        public event EventHandler SoftwareUpdateCompleted;
        public event EventHandler<string> SoftwareUpdateFailed;
        public event EventHandler<SwUpdateArgs> SoftwareUpdateWillBegin;
        public event EventHandler<SwSkipArgs> SoftwareUpdateSkipped;
        /// <summary>
        /// SoftwareUpdateWillBeginEx and SoftwareUpdateSkipped are raised only through their public
        /// Fire methods; Execute does not raise them.
        /// </summary>
        public event EventHandler<SwUpdateArgsEx> SoftwareUpdateWillBeginEx;

        private readonly IAlleZo _alleZo;
        /// <summary>
        /// An instance field that Execute starts and stops and resets at its end, so each run is
        /// timed from zero.
        /// </summary>
        private readonly Stopwatch _stopWatch = new Stopwatch();

        public void FireSoftwareUpdateCompleted() => SoftwareUpdateCompleted?.Invoke(this, EventArgs.Empty);

        public void FireSoftwareUpdateMessage(string e) => SoftwareUpdateMessage?.Invoke(this, e);

        public void FireSoftwareUpdateProgress(int e) => SoftwareUpdateProgress?.Invoke(this, e);

        public void FireSoftwareUpdateFailed(string e) => SoftwareUpdateFailed?.Invoke(this, e);

        public void FireSoftwareUpdateWillBegin(SwUpdateArgs e) => SoftwareUpdateWillBegin?.Invoke(this, e);
        
        public void FireSoftwareUpdateWillBeginEx(SwUpdateArgsEx e) => SoftwareUpdateWillBeginEx?.Invoke(this, e);

        public void FireSoftwareUpdateSkipped(SwSkipArgs e) => SoftwareUpdateSkipped?.Invoke(this, e);

        /// <summary>
        /// Execute the software by reading the firmware and making the device sw change to this software
        /// </summary>
        /// <param name="fileName">The hex file</param>
        /// <param name="softwareType">The software type to update</param>
        public bool Execute(string fileName, SoftwareType softwareType, uint firmwareBlockSize = 240)
        {
            bool didFail = false;
            string message = string.Empty;
            try
            {
                if (!File.Exists(fileName))
                {
                    didFail = true;
                    throw new FileNotFoundException($"Firmware file not found!", fileName);
                }
                
                FirmwareInfo firmwareInfo = new FirmwareInfo();
                // Parses the hex file into firmwareInfo; any exception here is caught below and
                // reported as a failure.
                HexFileReader.CreateFirmwareInfo(fileName, firmwareInfo);

                ISoftware software = SoftwareFactory(softwareType);
                software.Message += (_, s) => FireSoftwareUpdateMessage(s);
                software.Progress += (_, i) => FireSoftwareUpdateProgress(i);
                // The update classes here catch their own exceptions and report them only through
                // this event, so this handler is how Execute learns that they failed. It keeps the
                // last message for the statistics log.
                software.UpdateFailed += (_, s) =>
                {
                    didFail = true;
                    message = s;
                    FireSoftwareUpdateFailed(s);
                };

                FireSoftwareUpdateWillBegin(new SwUpdateArgs
                {
                    FileName = fileName,
                    SoftwareType = softwareType,
                    ImageSize = firmwareInfo.SoftwareImageSize
                }); ;

                _stopWatch.Start();
                // Runs synchronously on the calling thread, including all of the device waits.
                software.Update(firmwareInfo, _alleZo);

            }
            catch (Exception ex)
            {
                _stopWatch.Stop();
                didFail = true;
                message = ex.Message;
                FireSoftwareUpdateFailed(ex.Message);
            }
            finally
            {
                _stopWatch.Stop();
                // The 2 s delay before SoftwareUpdateCompleted happens only on success, and it
                // blocks the caller.
                if (didFail == false)
                {
                    Task.Delay(2000).GetAwaiter().GetResult();
                    FireSoftwareUpdateCompleted();
                }

                // The duration is logged in whole seconds by integer division, so 65432 ms logs
                // 65. The message is empty on success, and the type name is passed twice.
                _testCaseStatisticsCollector?.Log(
                    !didFail,
                    Convert.ToInt32(_stopWatch.ElapsedMilliseconds / 1000),
                    softwareType.ToString(),
                    message,
                    softwareType.ToString());

                _stopWatch.Reset();
            }
            return !didFail;
        }

        /// <summary>
        /// Maps each supported type to its update class; None and any undefined value throw.
        /// Because this runs inside Execute's try, such a throw is reported as a failed update
        /// after the file has been parsed.
        /// </summary>
        private ISoftware SoftwareFactory(SoftwareType softwareType)
        {
            switch (softwareType)
            {
                case SoftwareType.Main:
                    return new MainSoftware();
                case SoftwareType.Mmi:
                    return new MmiSoftware();
                case SoftwareType.Ultrasonic:
                    return new UltrasonicSoftware();
                case SoftwareType.Tracker:
                    return new TrackerSoftware();
                case SoftwareType.SubDevice:
                    return new SubDeviceSoftware();
                case SoftwareType.MainLoader:
                    return new MainLoaderSoftware();
                case SoftwareType.MmiLoader:
                    return new MmiLoaderSoftware();
                case SoftwareType.TrackerLoader:
                    return new TrackerLoaderSoftware();
                case SoftwareType.UltrasonicLoader:
                    return new UltrasonicLoaderSoftware();
                case SoftwareType.None:
                    throw new JalveLorSoftwareTypeNotSupportedException($"Software update for {softwareType} is not supported.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(softwareType), softwareType, null);
            }
        }
    }
}
