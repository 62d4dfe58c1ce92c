/*
 * Last fallback of Parse: keeps the raw description text when neither a typed parse nor a
 * string-list parse of it succeeded.
 */
namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageStringDescription : PublicMessage
    {
        public PublicMessageStringDescription(PublicMessage publicMessage, string description)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            Description = description;
        }

        public string Description { get; set; }
    }
}
