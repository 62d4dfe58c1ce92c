/*
 * Fallback result of Parse when the description deserializes as a JSON array of strings but no
 * typed description applied.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageStringListDescription : PublicMessage
    {
        public PublicMessageStringListDescription(PublicMessage publicMessage, List<string> descriptionList)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            DescriptionList = descriptionList;
        }

        public List<string> DescriptionList { get; set; }
    }
}
