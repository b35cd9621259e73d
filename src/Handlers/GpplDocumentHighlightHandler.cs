/*
 * Answers a highlight request by fetching the cached analysis for the document URI, asking its
 * symbol table for the symbol at the cursor, and returning that symbol's definition range as a
 * write followed by one read entry per recorded reference. When there is no cached analysis, no
 * symbol table, or no symbol under the cursor, the handler returns null rather than an empty
 * container.
 */
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;
using System.Threading;
using System.Threading.Tasks;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// textDocument/documentHighlight — highlights the symbol under the cursor.
///
/// Returns all occurrences of the symbol under the cursor within the current
/// document:
///   - One entry with Kind = Write for the definition
///   - One entry per reference with Kind = Read
/// </summary>
internal sealed class GpplDocumentHighlightHandler : DocumentHighlightHandlerBase
{
    private readonly ILogger<GpplDocumentHighlightHandler> _logger;
    private readonly GpplParseTreeCache                    _cache;

    public GpplDocumentHighlightHandler(
        ILogger<GpplDocumentHighlightHandler> logger,
        GpplParseTreeCache cache)
    {
        _logger = logger;
        _cache  = cache;
    }

    protected override DocumentHighlightRegistrationOptions CreateRegistrationOptions(
        DocumentHighlightCapability capability,
        ClientCapabilities          clientCapabilities)
        => new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
        };

    public override Task<DocumentHighlightContainer?> Handle(
        DocumentHighlightParams request,
        CancellationToken       ct)
    {
        var uri = request.TextDocument.Uri;
        _logger.LogDebug(
            "DocumentHighlight for {Uri} at {Position}",
            uri,
            request.Position);

        // The analysis is looked up by the URI's string form; a cache miss or an analysis without
        // a symbol table ends the request with null.
        var analysis = _cache.GetAnalysis(uri.ToString());
        if (analysis?.SymbolTable == null)
        {
            return Task.FromResult<DocumentHighlightContainer?>(null);
        }

        // Null means the cursor is not on any symbol the table knows, and that also gives a null
        // result rather than an empty list.
        var sym = analysis.SymbolTable.FindSymbolAtPosition(request.Position);
        if (sym == null)
        {
            return Task.FromResult<DocumentHighlightContainer?>(null);
        }

        // The definition comes first and references follow in the order the symbol stores them, so
        // the result always has at least one entry even when there are no references.
        var highlights = new List<DocumentHighlight>();

        // Definition is a write
        highlights.Add(new DocumentHighlight
        {
            Range = sym.DefinitionRange,
            Kind  = DocumentHighlightKind.Write,
        });

        // Each reference is a read
        foreach (var reference in sym.References)
        {
            highlights.Add(new DocumentHighlight
            {
                Range = reference.Range,
                Kind  = DocumentHighlightKind.Read,
            });
        }

        // Nothing here awaits, so the finished list is wrapped in an already completed task.
        return Task.FromResult<DocumentHighlightContainer?>(new DocumentHighlightContainer(highlights));
    }
}
