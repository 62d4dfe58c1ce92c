/*
 * Models for product-individual JSON in two shapes: a flat record and a nested record with data,
 * attributes and relationships sections. The nested record turns itself into the flat one through
 * ConvertToIprRecord. In both shapes, the setters for the tag and serial-number collections fill
 * the ignored Name and SerialNumber properties as a side effect, so those values appear as soon as
 * Newtonsoft assigns the collections during deserialization. A missing tag or an unparsable serial
 * leaves the earlier value in place rather than clearing it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Robotics.Cloud.External
{
    public class BasicIprRecord
    {
        /// <summary>
        /// Tag name whose value is copied into Name when the tags are assigned.
        /// </summary>
        public const string RoboticsNameKey = "rName";

        [JsonProperty("ipr_id")]
        public string IprId { get; set; } = null!;

        [JsonProperty("article_number")]
        public string ArticleNumber { get; set; } = null!;

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; } = null!;

        private IprSerialNumberData? _serialNumberData;

        private IprTag[]? _tags;

        [JsonProperty("tags")]
        public IprTag[]? Tags
        {
            get => _tags;
            // Each assignment takes the first tag named "rName" and copies its value into Name. If
            // the array is null or has no such tag, Name keeps whatever it held before.
            set
            {
                _tags = value;
                var tag = _tags?.FirstOrDefault(t => t.Name == RoboticsNameKey);
                if (tag is not null)
                    Name = tag.Value;
            }
        }

        [JsonProperty("serial_number")]
        public IprSerialNumberData? SerialNumberData
        {
            get => _serialNumberData;
            set
            {
                _serialNumberData = value;
                // Only a value that parses as uint updates SerialNumber, so "12345" gives 12345.
                // Text such as "-1", "AB12" or "4294967296" leaves SerialNumber unchanged, which
                // is 0 on a fresh record.
                if (_serialNumberData is not null && uint.TryParse(_serialNumberData.Value, out var serialNumber))
                    SerialNumber = serialNumber;
            }
        }

        /// <summary>
        /// Not read from JSON directly; it is filled by the serial_number setter above or assigned
        /// by ConvertToIprRecord.
        /// </summary>
        [JsonIgnore]
        public uint SerialNumber { get; set; }

        [JsonIgnore]
        public string Name { get; set; } = null!;
    }

    internal class BasicProductIndividualRecord
    {
        [JsonProperty("id")]
        public string IprId { get; set; } = null!;

        [JsonProperty("attributes")]
        public Attributes Attributes { get; set; } = null!;

        [JsonProperty("relationships")]
        public Relationship Relationship { get; set; } = null!;

        /// <summary>
        /// Reads through Attributes, so Attributes must be populated before this is used.
        /// </summary>
        [JsonIgnore]
        public uint SerialNumber => Attributes.SerialNumber;

        [JsonIgnore]
        public string Name => Attributes.Name;

        /// <summary>
        /// Walks relationships.product.data and takes its Id. Each step must be non-null when
        /// ConvertToIprRecord reads it.
        /// </summary>
        [JsonIgnore]
        public string ArticleNumber => Relationship.Product.ProductIndividualArticleNumberData.Id;

        /// <summary>
        /// Name is set before Tags in this initializer, so the Tags setter then overwrites Name
        /// with the rName tag value when one is present. SerialNumberData stays null and
        /// SerialNumber is copied as a number.
        /// </summary>
        public BasicIprRecord ConvertToIprRecord() => new()
        {
            ArticleNumber = ArticleNumber,
            IprId = IprId,
            SerialNumber = Attributes.SerialNumber,
            Name = Name,
            Tags = Attributes.Tags
        };
    }

    internal class ProductIndividualResponse
    {
        [JsonProperty("data")]
        public List<BasicProductIndividualRecord> Data { get; set; } = null!;
    }

    internal class Attributes
    {
        public const string RoboticsNameKey = "rName";
        /// <summary>
        /// Only an identifier whose type equals this value is used as the serial number.
        /// </summary>
        public const string SerialNumberIdentifierKey = "SERIAL_NO";

        private IprTag[]? _tags;

        [JsonProperty("tags")]
        public IprTag[]? Tags
        {
            get => _tags;
            set
            {
                _tags = value;
                var tag = _tags?.FirstOrDefault(t => t.Name == RoboticsNameKey);
                if (tag is not null)
                    Name = tag.Value;
            }
        }

        private IprSerialNumberData[]? _serialNumberData;

        [JsonProperty("identifiers")]
        public IprSerialNumberData[]? SerialNumberData
        {
            get => _serialNumberData;
            // Takes the first identifier of type SERIAL_NO and parses it as uint. A later
            // duplicate identifier is ignored, and a failed parse leaves SerialNumber untouched.
            set
            {
                _serialNumberData = value;
                var identifier =
                    _serialNumberData?.FirstOrDefault(s => s.Type == SerialNumberIdentifierKey);
                if (identifier is not null && uint.TryParse(identifier.Value, out var serialNumber))
                    SerialNumber = serialNumber;
            }
        }

        /// <summary>
        /// Private setter: outside code can set it only through the identifiers collection.
        /// </summary>
        [JsonIgnore]
        public uint SerialNumber { get; private set; }

        [JsonIgnore]
        public string Name { get; set; } = null!;
    }

    internal class Relationship
    {
        [JsonProperty("product")]
        public Product Product { get; set; } = null!;
    }

    internal class Product
    {
        [JsonProperty("data")]
        public ProductIndividualArticleNumberData ProductIndividualArticleNumberData { get; set; } = null!;
    }

    /// <summary>
    /// Type/value pair used both for the single serial_number object of the flat record and for
    /// each entry of the nested identifiers array.
    /// </summary>
    public class IprSerialNumberData
    {
        [JsonProperty("type")]
        public string Type { get; set; } = null!;

        [JsonProperty("value")]
        public string Value { get; set; } = null!;
    }
}
