/*
 * Result of Parse for error code 9: copies the base message's fields and holds the failed-login
 * details deserialized from the JSON description.
 */
namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageFailedToLogin : PublicMessage
    {
        public PublicMessageFailedToLogin(PublicMessage publicMessage, PublicMessageFailedToLoginDescription description)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            Description = description;
        }

        public PublicMessageFailedToLoginDescription Description { get; set; }
    }
}
