/*
 * Answers go-to-definition by taking the cached analysis for the requested document and resolving
 * the symbol under the cursor in its symbol table. If that lookup finds nothing and the multi-file
 * provider allows it, the identifier text at the position is taken from the snapshot and resolved
 * across files. Symbols flagged System or Vmid get no answer. Any other local symbol returns its
 * definition range in the same document.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Handles textDocument/definition requests (go-to-definition).
/// </summary>
internal sealed class GpplDefinitionHandler : DefinitionHandlerBase
{
    private readonly ILogger<GpplDefinitionHandler> _logger;
    private readonly GpplParseTreeCache _cache;
    private readonly IProFeatureProvider _proFeatures;

    public GpplDefinitionHandler(
        ILogger<GpplDefinitionHandler> logger,
        GpplParseTreeCache cache,
        IProFeatureProvider proFeatures
    )
    {
        _logger = logger;
        _cache = cache;
        _proFeatures = proFeatures;
    }

    protected override DefinitionRegistrationOptions CreateRegistrationOptions(
        DefinitionCapability capability,
        ClientCapabilities clientCapabilities
    ) => new() { DocumentSelector = GpplConstants.DocumentSelector };

    public override async Task<LocationOrLocationLinks?> Handle(
        DefinitionParams request,
        CancellationToken ct
    )
    {
        var uri = request.TextDocument.Uri;
        _logger.LogDebug("Definition for {Uri} at {Position}", uri, request.Position);

        var analysis = _cache.GetAnalysis(uri.ToString());
        // A missing analysis or symbol table returns null, which in LSP means no definition,
        // rather than raising an error.
        if (analysis?.SymbolTable is null)
            return null;

        var symbol = analysis.SymbolTable.FindSymbolAtPosition(request.Position);
        if (symbol is null)
        {
            // Single-file lookup failed — Pro cross-file lookup when enabled.
            if (!_proFeatures.CanHandleMultiFile)
                return null;

            var identifier = GpplIdentifierExtractor.GetIdentifierAtPosition(
                analysis.Snapshot,
                request.Position
            );
            if (identifier is null)
                return null;

            var crossFileDefinitions = await _proFeatures
                .FindDefinitionAcrossFilesAsync(uri, identifier, ct)
                .ConfigureAwait(false);

            // Zero cross-file results map to null, one result is wrapped on its own, and two or
            // more become a list with one link built from each Location.
            return crossFileDefinitions.Count switch
            {
                0 => null,
                1 => new LocationOrLocationLinks(
                    crossFileDefinitions[0] // LocationOrLocationLink implicit conversion from Location
                ),
                _ => new LocationOrLocationLinks(
                    crossFileDefinitions.Select(l =>
                        new LocationOrLocationLink(l)
                    )
                ),
            };
        }

        // System and VMID symbols are not defined in this file.
        if (
            symbol.Modifiers.HasFlag(GpplSymbolModifiers.System)
            || symbol.Modifiers.HasFlag(GpplSymbolModifiers.Vmid)
        )
        {
            _logger.LogDebug(
                "Definition skipped for {Kind} symbol {Name} (system/VMID, not defined in this file)",
                symbol.Kind,
                symbol.Name
            );
            return null;
        }

        // The request URI is reused because the symbol came from this document's own table; only
        // the range comes from the symbol.
        var definition = new Location { Uri = uri, Range = symbol.DefinitionRange };
        return new LocationOrLocationLinks(new LocationOrLocationLink(definition));
    }
}
