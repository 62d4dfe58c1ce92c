/*
 * Result of Parse for test code 12: copies the base message's fields and adds a description,
 * deserialized from JSON, that pairs an expected string with a seen string.
 */
namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageSoftwarePackageOnTarget : PublicMessage
    {
        public PublicMessageSoftwarePackageOnTarget(PublicMessage publicMessage,
            PublicMessageSoftwarePackageOnTargetDescription description)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            Description = description;
        }

        public PublicMessageSoftwarePackageOnTargetDescription Description { get; set; }
    }

    public class PublicMessageSoftwarePackageOnTargetDescription
    {
        public string Expected { get; set; }

        public string Seen { get; set; }
    }
}
