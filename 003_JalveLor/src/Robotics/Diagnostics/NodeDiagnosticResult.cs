/*
 * Diagnostic finding about one node type, carrying severity, message text and a message
 * identifier.
 */
namespace JalveLor.Robotics.Diagnostics
{
    public class NodeDiagnosticResult
    {
        public Guid MessageId { get; set; }
        public DiagnosticSeverity DiagnosticSeverity { get; set; }
        public string Message { get; set; }
        public NodeType NodeType { get; set; }
    }
}
