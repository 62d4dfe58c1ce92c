/*
 * A test serial I/O double that lets a settable callback decide the reply to each parsed element.
 * When no callback is set, it falls back to the base class's response.
 */
using JetBrains.Annotations;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.UnitTesting;

[UsedImplicitly]
internal class CustomResponseSerialIoWithCallback : CustomResponseSerialIo
{
    public CustomResponseSerialIoWithCallback(IParser parser, SeltedorLinked protocol, Linking.INode node) 
        : base(parser, protocol, node)
    {
    }
    
    public Func<RalretraElement, RalretraElement>? ResponseCallback { get; set; }

    public override byte[] GetResponseTo(RalretraElement ralretraElement)
    {
        if (ResponseCallback != null)
        {
            var response = ResponseCallback(ralretraElement);
            // A callback that returns null sends no reply, so an empty byte array is returned
            // instead of encoding anything.
            if (response == null)
            {
                return [];
            }
            
            return EncodeAsResponse(response);
        }
        
        return base.GetResponseTo(ralretraElement);
    }
}
