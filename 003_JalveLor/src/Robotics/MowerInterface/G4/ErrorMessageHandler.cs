using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The message list of a device that has no mower status of its own, such as a station: it is
    /// read the way a G4 mower status reads its messages.
    /// </summary>
    public class ErrorMessageHandler : IErrorMessageHandler
    {
        private readonly MowerStatus _status;

        public ErrorMessageHandler(SendHelper sendHelper, MowerNode mainNode)
        {
            _status = new MowerStatus(sendHelper, mainNode, null, null);
        }

        public Task<IEnumerable<MowerMessage>> GetMessages(CancellationToken cancellationToken) => _status.GetMessages(cancellationToken);

        public Task<MowerMessage> GetMessage(uint index) => _status.GetMessage(index);

        public Task<bool> ClearMessages() => _status.ClearMessages();

        public Task<bool> HasMessages() => _status.HasMessages();
    }
}
