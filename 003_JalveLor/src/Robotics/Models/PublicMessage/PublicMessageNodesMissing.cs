/*
 * Result of Parse for error code 2: keeps the base message's text, type, code and success flag and
 * adds node entries deserialized from the JSON description.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageNodesMissing : PublicMessage
    {
        public PublicMessageNodesMissing(PublicMessage publicMessage, List<NodeMissingInformation> description)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            NodesMissingInformationList = description;
        }

        public List<NodeMissingInformation> NodesMissingInformationList { get; set; }
    }
}
