/*
 * Result of Parse for error code 13: holds the installation result read from the description by
 * name or EnumMember value, or the enum's default when nothing matches.
 */
namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessageInstallationFailed : PublicMessage
    {
        public PublicMessageInstallationFailed(PublicMessage publicMessage, InstallationResult installationResult)
            : base(publicMessage.Message, publicMessage.Type, publicMessage.MessageCode, publicMessage.SuccessFul)
        {
            InstallationResult = installationResult;
        }

        public InstallationResult InstallationResult { get; set; }
    }
}
