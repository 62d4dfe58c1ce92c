/*
 * Result of Parse for error code 7: copies the base message's fields and adds a firmware
 * description deserialized from JSON, whose firmware type is read from a string field.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageUnableToDetermineFirmware : PublicMessage
    {
        public PublicMessageUnableToDetermineFirmware(PublicMessage publicMessage,
            UnableToDetermineFirmwareDescription description)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            Description = description;
        }

        public UnableToDetermineFirmwareDescription Description { get; set; }
    }

    public class UnableToDetermineFirmwareDescription
    {
        /// <summary>
        /// The JsonProperty attribute lets the deserializer fill this protected property from the
        /// JSON field "type".
        /// </summary>
        [JsonProperty("type")] protected string FirmwareTypeString { get; set; }

        public int NodeType { get; set; }

        public System.Version BoardType { get; set; }

        public string NodeNamePrefix { get; set; }

        /// <summary>
        /// Recomputed on every read and left out of JSON; a null or unrecognised type string gives
        /// FirmwareType.Unknown.
        /// </summary>
        [JsonIgnore]
        public FirmwareType FirmwareType =>
            System.Enum.TryParse(FirmwareTypeString, out FirmwareType parsedEnum)
                ? parsedEnum
                : FirmwareType.Unknown;
    }
}
