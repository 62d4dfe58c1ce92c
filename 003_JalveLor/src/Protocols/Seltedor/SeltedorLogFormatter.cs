using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;

namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// Turns device log lines into readable text. A line is comma separated:
    /// time, level, source, line, log string id, then the values for that log string, e.g.
    /// "1700000000,2,motor.c,120,17,42". The time is Unix seconds, the level a ProtocolLogType
    /// number or name, and the log string id is looked up in the model's LogStrings. A line that
    /// does not have these fields is kept as the message.
    /// </summary>
    public static class SeltedorLogFormatter
    {
        private const char Separator = ',';
        private const int FixedFields = 5;

        public static ProtocolLogEventArgs Parse(string line, RalretraModel? model)
        {
            var fields = line.Split(Separator);
            if (fields.Length < FixedFields
                || !long.TryParse(fields[0].Trim(), out var seconds)
                || !int.TryParse(fields[3].Trim(), out var lineNumber))
            {
                return new ProtocolLogEventArgs { TimeStamp = DateTime.Now, Message = line, Source = string.Empty, Type = ProtocolLogType.Info };
            }

            var id = fields[4].Trim();
            var values = fields.Skip(FixedFields).Select(v => v.Trim()).ToArray();
            var message = model?.LogStrings != null && model.LogStrings.TryGetValue(id, out var format)
                ? format.FormatWithValues(values)
                : string.Join(Separator, fields.Skip(FixedFields - 1));

            return new ProtocolLogEventArgs
            {
                TimeStamp = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime,
                Type = ParseType(fields[1].Trim()),
                Source = fields[2].Trim(),
                Line = lineNumber,
                Message = message
            };
        }

        public static string[] GetLogsFromGzip(string inputFilePath)
        {
            using var file = File.OpenRead(inputFilePath);
            using var gzip = new GZipStream(file, CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The first line is the model version the log was written with and is not converted.
        /// </summary>
        public static List<string> ConvertLogs(IEnumerable<string> inputLines, RalretraModel model)
        {
            return inputLines.Skip(1).Select(l => Format(Parse(l, model))).ToList();
        }

        public static void SaveToLogFile(string outputFilePath, IEnumerable<string> lines)
        {
            File.WriteAllLines(outputFilePath, lines);
        }

        /// <summary>
        /// Converts a log stream line by line. With modelVersionInFirstLine the first line names
        /// the model, which the parser loads; otherwise the parser's loaded model is used.
        /// keepRawLines writes each device line above its conversion.
        /// </summary>
        public static async Task ConvertLogStreamAsync(Stream input, Stream output, IParser parser, bool keepRawLines, bool modelVersionInFirstLine)
        {
            using var reader = new StreamReader(input, Encoding.UTF8, false, 4096, true);
            using var writer = new StreamWriter(output, new UTF8Encoding(false), 4096, true);
            var model = parser.LoadedModel;
            if (modelVersionInFirstLine)
            {
                var version = await reader.ReadLineAsync().ConfigureAwait(false);
                model = await parser.LoadModelAsync(version, System.Threading.CancellationToken.None).ConfigureAwait(false) ?? model;
            }

            string? line;
            while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                if (keepRawLines)
                {
                    await writer.WriteLineAsync(line).ConfigureAwait(false);
                }

                await writer.WriteLineAsync(Format(Parse(line, model))).ConfigureAwait(false);
            }
        }

        private static string Format(ProtocolLogEventArgs log)
        {
            return $"{log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)} {log.Type} {log.Source}({log.Line}): {log.Message}";
        }

        private static ProtocolLogType ParseType(string level)
        {
            if (int.TryParse(level, out var number) && Enum.IsDefined(typeof(ProtocolLogType), number))
            {
                return (ProtocolLogType)number;
            }

            return Enum.TryParse<ProtocolLogType>(level, true, out var type) ? type : ProtocolLogType.Info;
        }
    }
}
