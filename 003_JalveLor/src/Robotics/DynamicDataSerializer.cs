/*
 * Builds one JSON document in memory. The constructor opens the root object, and
 * FinalizeSerialization closes it and returns the stream. Recordings go into a "recordings" array
 * that is opened by BeginRecordings, filled by any number of AddRecordings calls and closed by
 * EndRecordings, with the flag rejecting calls out of that order. AddData writes properties of the
 * root object, so it belongs outside the Begin/End pair.
 */
using System.IO;
using System.Text;

using Dahomey.Cbor.ObjectModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JalveLor.Exceptions;
using JalveLor.AlleZo.EmbeddedConfig;
using JalveLor.Format;

namespace JalveLor.Robotics
{
    internal class DynamicDataSerializer
    {
        private readonly Stream _outputStream;
        private readonly StreamWriter _streamWriter;
        private readonly JsonTextWriter _jsonWriter;

        /// <summary>
        /// True only between BeginRecordings and EndRecordings; both array calls and AddRecordings
        /// check it.
        /// </summary>
        private bool _addingRecordings;

        public DynamicDataSerializer()
        {
            _outputStream = new MemoryStream();
            _streamWriter = new StreamWriter(_outputStream, Encoding.UTF8);
            // With CloseOutput set, closing the JSON writer would also close the stream writer and
            // the memory stream beneath it.
            _jsonWriter = new JsonTextWriter(_streamWriter) { CloseOutput = true };

            _jsonWriter.WriteStartObject();
        }

        public void BeginRecordings()
        {
            if (_addingRecordings)
            {
                throw new JalveLorInvalidOperationException("Already begun adding recordings.");
            }

            _jsonWriter.WritePropertyName("recordings");
            _jsonWriter.WriteStartArray();
            _addingRecordings = true;
        }

        public void AddRecordings(System.Collections.Generic.IEnumerable<DynamicRecording> recordings)
        {
            if (!_addingRecordings)
            {
                throw new JalveLorInvalidOperationException("Cannot add recordings before calling BeginRecordings.");
            }


            foreach (var recording in recordings)
            {
                AddRecording(recording);
            }
        }
        public void AddData(CborObject data)
        {
            // Writes each entry of the text form as a property of the root object. For example
            // {"a":1} adds "a":1 .
            var reader = new JsonTextReader(new StringReader(data.ToString())) { DateParseHandling = DateParseHandling.None };

            // Writing through the writer lets it place the separators between properties.
            foreach (var property in JObject.Load(reader).Properties())
            {
                property.WriteTo(_jsonWriter);
            }
        }

        public void EndRecordings()
        {
            if (!_addingRecordings)
            {
                throw new JalveLorInvalidOperationException("Cannot end recordings before calling BeginRecordings.");
            }
            // Closes the array opened by BeginRecordings.
            _jsonWriter.WriteEnd();
            _addingRecordings = false;
        }

        public Stream FinalizeSerialization()
        {
            _jsonWriter.WriteEndObject();
            _jsonWriter.Flush();
            _streamWriter.Flush();

            // The memory stream's position is left at the end of the written data, so a reader
            // must seek back to 0 first.
            return _outputStream;
        }

        private void AddRecording(DynamicRecording recording)
        {
            var jObject = RalretraFormatter.SerializeDynamicRecordingToJObject(recording, AttributeJsonFormat.Default);
            // Written as a raw value, so the text is not reformatted, but the writer still places
            // the comma between array items.
            _jsonWriter.WriteRawValue(JsonConvert.SerializeObject(jObject));
        }
    }
}
