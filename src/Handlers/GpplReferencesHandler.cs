/*
 * Answers references requests. It resolves the symbol at the cursor in the cached analysis and
 * collects its definition (when requested) and its references in this document. When no symbol
 * resolves, it reads the raw identifier instead and continues only if the pro provider handles
 * multiple files. With multi-file support, results from other files are appended under the same
 * name. Null is returned when there is no analysis or symbol table, no identifier, or no location
 * at all for an unresolved name; a resolved symbol yields a container even when it is empty.
 */
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;

namespace IxraRix.GPPL.Server.Handlers
{
    /// <summary>Handles textDocument/references — finds all references to a symbol.</summary>
    internal sealed class GpplReferencesHandler : ReferencesHandlerBase
    {
        private readonly ILogger<GpplReferencesHandler> _logger;
        private readonly GpplParseTreeCache _cache;
        /// <summary>
        /// Required here, unlike the hover handler's optional provider.
        /// </summary>
        private readonly IProFeatureProvider _proFeatures;

        public GpplReferencesHandler(
            ILogger<GpplReferencesHandler> logger,
            GpplParseTreeCache cache,
            IProFeatureProvider proFeatures)
        {
            _logger = logger;
            _cache = cache;
            _proFeatures = proFeatures;
        }

        protected override ReferenceRegistrationOptions CreateRegistrationOptions(
            ReferenceCapability capability, ClientCapabilities clientCapabilities)
            => new() { DocumentSelector = GpplConstants.DocumentSelector };

        public override async Task<LocationContainer?> Handle(ReferenceParams request, CancellationToken ct)
        {
            var uri = request.TextDocument.Uri;
            _logger.LogDebug("References for {Uri} at {Position}", uri, request.Position);

            var analysis = _cache.GetAnalysis(uri.ToString());
            // A missing analysis and a missing symbol table both end the request with null.
            if (analysis?.SymbolTable == null)
                return null;

            var symbol = analysis.SymbolTable.FindSymbolAtPosition(request.Position);
            var locations = new List<Location>();
            string name;

            if (symbol != null)
            {
                name = symbol.Name;

                // The declaration is added first, so it leads the result list.
                if (request.Context.IncludeDeclaration)
                {
                    locations.Add(new Location
                    {
                        Uri = uri,
                        Range = symbol.DefinitionRange
                    });
                }

                // The symbol table covers only this document, so every local location uses the
                // request's URI.
                foreach (var reference in symbol.References)
                {
                    locations.Add(new Location
                    {
                        Uri = uri,
                        Range = reference.Range
                    });
                }
            }
            else
            {
                var id = GpplIdentifierExtractor.GetIdentifierAtPosition(analysis.Snapshot, request.Position);
                if (id == null)
                    return null;

                // Without multi-file support, an unresolved identifier has nowhere to be looked
                // up.
                if (!_proFeatures.CanHandleMultiFile)
                    return null;

                name = id;
            }

            if (_proFeatures.CanHandleMultiFile)
            {
                // The caller's IncludeDeclaration flag is passed on, and cross-file locations are
                // appended after the local ones.
                var crossFile = await _proFeatures.FindReferencesAcrossFilesAsync(uri, name, request.Context.IncludeDeclaration, ct).ConfigureAwait(false);
                locations.AddRange(crossFile);
            }

            // Only an unresolved name maps an empty result to null.
            if (symbol == null && locations.Count == 0)
                return null;

            return new LocationContainer(locations);
        }
    }
}
