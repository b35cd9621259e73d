using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxraRix.GPPL.Server.Pro;

/// <summary>
/// Tier-gating SPI: handlers delegate Pro-only behaviours to an
/// injected <c>IProFeatureProvider</c>.
/// </summary>
public interface IProFeatureProvider
{
    /// <summary>
    /// Handlers check these flags before calling the matching members below, so a provider that
    /// reports false need not supply real behaviour.
    /// </summary>
    bool CanHandleMultiFile { get; }
    bool CanHandleCommentAlignment { get; }
    bool CanHandleAdvancedDiagnostics { get; }
    bool CanHandleTraceCodegen { get; }

    // --- Multi-file ---
    Task<IReadOnlyList<Location>> FindDefinitionAcrossFilesAsync(DocumentUri fromUri, string symbolName, CancellationToken ct);
    /// <summary>Checks whether <paramref name="symbolName"/> is known as a
    /// cross-file symbol from the supplied document.</summary>
    bool IsKnownCrossFileSymbol(DocumentUri fromUri, string symbolName);

    // --- Advanced diagnostics ---
    /// <summary>
    /// Returns a CodeAction that inserts the missing <c>Including "init.inc"</c>
    /// line, or null when no fix applies.
    /// </summary>
    Task<CodeAction?> GetInitIncFixAsync(DocumentUri uri, Diagnostic diagnostic, CancellationToken ct);
    /// <summary>
    /// Returns true when some other document includes the supplied document.
    /// </summary>
    Task<bool> IsIncludedByOthersAsync(DocumentUri uri, CancellationToken ct);

    // --- Multi-file ---
    Task<Hover?> HoverAcrossFilesAsync(DocumentUri fromUri, string symbolName, CancellationToken ct);
    /// <summary>
    /// The partialName argument is the typed prefix, and it may be empty at the start of a word.
    /// </summary>
    Task<IReadOnlyList<CompletionItem>> CompleteAcrossFilesAsync(DocumentUri fromUri, string partialName, CancellationToken ct);
    /// <summary>
    /// When includeDeclaration is true, the defining location is returned along with the uses.
    /// </summary>
    Task<IReadOnlyList<Location>> FindReferencesAcrossFilesAsync(DocumentUri fromUri, string symbolName, bool includeDeclaration, CancellationToken ct);
    Task<IReadOnlyList<Diagnostic>> GetMultiFileDiagnosticsAsync(DocumentUri uri, CancellationToken ct);
    /// <summary>
    /// The rename may come back rejected, with MultiFileRenameStatus telling callers whether any
    /// edits apply.
    /// </summary>
    Task<MultiFileRenameResult> RenameAcrossFilesAsync(DocumentUri fromUri, string symbolName, string newName, CancellationToken ct);
}

/// <summary>
/// Rejected means no edit set should be applied.
/// </summary>
public enum MultiFileRenameStatus { Success, Rejected }
