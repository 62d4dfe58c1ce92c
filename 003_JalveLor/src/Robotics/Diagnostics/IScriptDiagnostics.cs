using System.Collections.Generic;

namespace JalveLor.Robotics.Diagnostics;

public interface IScriptDiagnostics
{
    /// <summary>
    /// <see cref="NodeDiagnosticResult">Diagnostic results</see> related to the physical nodes of the mower.
    /// </summary>
    IReadOnlyList<NodeDiagnosticResult> NodeDiagnosticResults { get; }

    /// <summary>
    /// <see cref="LinkDiagnosticResult">Diagnostic results</see> related to <see cref="NodeLink"/> instances.
    /// </summary>
    IReadOnlyList<LinkDiagnosticResult> LinkDiagnosticResults { get; }

    /// <summary>
    /// <see cref="GeneralDiagnosticResult">Diagnostic results</see> not related to any specific node, link, or component.
    /// </summary>
    IReadOnlyList<GeneralDiagnosticResult> GeneralDiagnosticResults { get; }


    /// <summary>
    /// Adds a result tagged with messageId; the matching Remove call finds it by the same id and
    /// target.
    /// </summary>
    void AddNodeDiagnosticResult(NodeType nodeType, DiagnosticSeverity severity, string message,
        string messageId);
    void AddLinkDiagnosticResult(NodeLink link, DiagnosticSeverity severity, string message, string messageId);
    void AddGeneralDiagnosticResult(DiagnosticSeverity severity, string message, string messageId);


    /// <summary>
    /// Removes results by id, scoped to the node, the link or the general list.
    /// </summary>
    void RemoveNodeDiagnosticResult(NodeType nodeType, string messageId);
    void RemoveLinkDiagnosticResult(NodeLink link, string messageId);
    void RemoveGeneralDiagnosticResult(string messageId);


    /// <summary>
    /// Either list may be null, so nodes or links can be highlighted on their own.
    /// </summary>
    void HighlightItems(IEnumerable<NodeType> nodes = null, IEnumerable<NodeLink> links = null);
    void ClearHighlightedItems();
}
