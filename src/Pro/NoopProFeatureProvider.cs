/*
 * Implements IProFeatureProvider with no behavior: every CanHandle flag is a constant false, and
 * every query returns an already-completed task holding an empty list, null or false. Callers
 * therefore get a working provider that finds nothing across files and ignores all arguments,
 * including the cancellation token.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace IxraRix.GPPL.Server.Pro;

public sealed class NoopProFeatureProvider : IProFeatureProvider
{
    public bool CanHandleMultiFile => false;
    public bool CanHandleCommentAlignment => false;
    public bool CanHandleAdvancedDiagnostics => false;
    public bool CanHandleTraceCodegen => false;

    /// <summary>
    /// Array.Empty hands back a shared zero-length array, so the list-returning methods allocate no
    /// new list on each call.
    /// </summary>
    public Task<IReadOnlyList<Location>> FindDefinitionAcrossFilesAsync(DocumentUri fromUri, string symbolName, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<Location>>(Array.Empty<Location>());

    public bool IsKnownCrossFileSymbol(DocumentUri fromUri, string symbolName) => false;

    public Task<Hover?> HoverAcrossFilesAsync(DocumentUri fromUri, string symbolName, CancellationToken ct) =>
        Task.FromResult<Hover?>(null);

    public Task<IReadOnlyList<CompletionItem>> CompleteAcrossFilesAsync(DocumentUri fromUri, string partialName, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<CompletionItem>>(Array.Empty<CompletionItem>());

    public Task<IReadOnlyList<Location>> FindReferencesAcrossFilesAsync(DocumentUri fromUri, string symbolName, bool includeDeclaration, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<Location>>(Array.Empty<Location>());

    public Task<IReadOnlyList<Diagnostic>> GetMultiFileDiagnosticsAsync(DocumentUri uri, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<Diagnostic>>(Array.Empty<Diagnostic>());

    /// <summary>
    /// Returns null instead of a MultiFileRenameResult, so there is no status, edit or skipped list
    /// to read.
    /// </summary>
    public Task<MultiFileRenameResult?> RenameAcrossFilesAsync(DocumentUri fromUri, string symbolName, string newName, CancellationToken ct) =>
        Task.FromResult<MultiFileRenameResult?>(null);

    /// <summary>
    /// No code action is offered for any diagnostic.
    /// </summary>
    public Task<CodeAction?> GetInitIncFixAsync(DocumentUri uri, Diagnostic diagnostic, CancellationToken ct) =>
        Task.FromResult<CodeAction?>(null);

    /// <summary>
    /// Reports the document as not included by any other, whatever the uri.
    /// </summary>
    public Task<bool> IsIncludedByOthersAsync(DocumentUri uri, CancellationToken ct) =>
        Task.FromResult(false);
}
