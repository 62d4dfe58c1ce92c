/*
 * Result of Parse for error code 1: keeps the base message's text, type, code and success flag and
 * adds board entries deserialized from the JSON description.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageBoardsMissing : PublicMessage
    {
        public PublicMessageBoardsMissing(PublicMessage publicMessage, List<BoardMissingInformation> description)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            BoardMissingInformationList = description;
        }

        public List<BoardMissingInformation> BoardMissingInformationList { get; set; }
    }
}
