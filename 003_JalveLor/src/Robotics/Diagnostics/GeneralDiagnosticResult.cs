/*
 * Diagnostic finding tied to no node or link: severity, message text and message identifier.
 */
namespace JalveLor.Robotics.Diagnostics
{
    public class GeneralDiagnosticResult
    {
        public DiagnosticSeverity DiagnosticSeverity { get; set; }
        public string Message { get; set; }
        public Guid MessageId { get; set; }
    }
}
