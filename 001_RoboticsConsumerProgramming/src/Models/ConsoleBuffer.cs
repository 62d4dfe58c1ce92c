/*
 * Sends console text and protocol log entries to the class's NLog logger and does not store them
 * as buffer elements. The Buffer collection is read, indexed and cleared here, but none of these
 * methods add to it. Most text methods go through AddTextWithMore, which writes at Debug level,
 * while AddLog picks the logger level from the entry's type.
 */
using System.Collections.ObjectModel;
using NLog;
using Newtonsoft.Json.Linq;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;

namespace Robotics.ConsumerProgramming.Models;

 public class ConsoleBuffer : IConsoleBuffer
    {
        public event EventHandler<BufferElement>? ElementAdded;
        /// <summary>
        /// The logger is static and named after this class, so all instances write to the same
        /// logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public ObservableCollection<BufferElement> Buffer { get; } = new();
        public int Length { get; }
        /// <summary>
        /// Forwards to the single-argument AddLog, which does the formatting and picks the level.
        /// </summary>
        public void AddLog(ProtocolLogEventArgs log, IParser parser)
        {
            AddLog(log);
        }

        /// <summary>
        /// Builds a new list of each element's ReceivedMessage in buffer order; an empty buffer
        /// gives an empty list.
        /// </summary>
        public List<string> StringBuffer()
        {
            return Buffer.Select(i => i.ReceivedMessage).ToList();
        }
        public void Clear()
        {
            Buffer.Clear();
        }

        /// <summary>
        /// Indexes the collection directly, so an index outside 0 to Count-1 throws instead of
        /// returning null.
        /// </summary>
        public BufferElement ElementAt(int index)
        {
            return Buffer[index];
        }

        /// <summary>
        /// Only text and elementType reach the log, at Debug level; the byte arrays, delay and bold
        /// flag do not appear in the output.
        /// </summary>
        public void AddTextWithMore(string text, ElementType elementType, byte[]? sentBytes, byte[]? receivedBytes, int responseDelay, bool bold)
        {
            var consoleOutput = $"ConsoleBuffer: {text} {elementType}";
            _logger.Debug(consoleOutput);
        }

        public void Log(string text)
        {
            _logger.Info(text);
        }

        /// <summary>
        /// The bold flag does not change anything, so this writes the same Info entry as
        /// Log(string).
        /// </summary>
        public void Log(string text, Boolean bold)
        {
            _logger.Info(text);
        }

        /// <summary>
        /// Warnings go out at Debug level with the type in the text, e.g. "low battery" becomes
        /// "ConsoleBuffer: low battery Warn".
        /// </summary>
        public void LogWarning(string text)
        {
            AddTextWithMore(text, ElementType.Warn, null, null, 0, false);
        }

        public void LogError(string text)
        {
            AddTextWithMore(text, ElementType.Error, null, null, 0, false);
        }

        public void AddText(string text, ElementType elementType)
        {
            AddTextWithMore(text, ElementType.Default, null, null, 0, false);
        }

        public void AddText(string text, ElementType elementType, bool bold)
        {
            AddTextWithMore(text, ElementType.Default, null, null, 0, false);
        }

        public void AddBoldText(string text, ElementType elementType)
        {
            AddTextWithMore(text, ElementType.Default, null, null, 0, false);
        }

        public void AddElement(BufferElement bufferElement, ElementType elementType)
        {
            //ignored
        }

        public void AddElement(JObject element, ElementType elementType)
        {
            //ignored
        }

        /// <summary>
        /// Formats the entry as "timestamp - message - source (line)" and writes it at the level
        /// that matches its type.
        /// </summary>
        public void AddLog(ProtocolLogEventArgs log)
        {
            var logMessage = $"{log.TimeStamp} - {log.Message} - {log.Source} ({log.Line})";

            switch (log.Type)
            {
                case ProtocolLogType.Info:
                    _logger.Info(logMessage);
                    break;
                case ProtocolLogType.Warn:
                    _logger.Warn(logMessage);
                    break;
                case ProtocolLogType.Error:
                    _logger.Error(logMessage);
                    break;
                case ProtocolLogType.Debug:
                    _logger.Debug(logMessage);
                    break;
                case ProtocolLogType.Trace:
                    _logger.Trace(logMessage);
                    break;
                // Any type other than the five listed throws, so adding a new log type also needs
                // a case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
