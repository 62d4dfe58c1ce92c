/*
 * Diagnostic finding about a link between two node types, with severity, message text and message
 * identifier.
 */
namespace JalveLor.Robotics.Diagnostics
{
    public class LinkDiagnosticResult
    {
        public Guid MessageId { get; set; }
        public DiagnosticSeverity DiagnosticSeverity { get; set; }
        public string Message { get; set; }
        public NodeType SourceNodeType { get; set; }
        public NodeType TargetNodeType { get; set; }
    }
}
