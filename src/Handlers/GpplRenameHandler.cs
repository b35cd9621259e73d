/*
 * Answers rename requests for GPPL documents by turning the symbol at the cursor into text edits,
 * either in the one document or through the optional Pro provider. Handle reads the cached
 * analysis, resolves the symbol, refuses system and read-only symbols and names that fail
 * IsValidIdentifier, then returns BuildLocalEdit's edit or hands off to
 * HandleMultiFileRenameAsync. The multi-file path is taken only when the provider reports
 * CanHandleMultiFile: for identifiers the file does not resolve, and for procedures or
 * global-scope symbols, where the local edit is passed along as a fallback.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Window;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Renames local variables and parameters in-file; when a Pro <see cref="IProFeatureProvider"/> opts
/// in, also renames procedure and global identifiers workspace-wide via the Pro feature.
/// </summary>
internal sealed class GpplRenameHandler : RenameHandlerBase
{
    private readonly ILogger<GpplRenameHandler> _logger;
    private readonly GpplParseTreeCache _cache;
    private readonly IProFeatureProvider? _proFeatures;
    private readonly ILanguageServerFacade? _server;

    /// <summary>
    /// The Pro provider and server facade are optional; without the provider every rename stays
    /// in-file, and without the facade warnings are not shown to the user.
    /// </summary>
    public GpplRenameHandler(
        ILogger<GpplRenameHandler> logger,
        GpplParseTreeCache cache,
        IProFeatureProvider? proFeatures = null,
        ILanguageServerFacade? server = null)
    {
        _logger = logger;
        _cache = cache;
        _proFeatures = proFeatures;
        _server = server;
    }

    protected override RenameRegistrationOptions CreateRegistrationOptions(
        RenameCapability capability,
        ClientCapabilities clientCapabilities) =>
        new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            PrepareProvider = true
        };

    public override async Task<WorkspaceEdit?> Handle(RenameParams request, CancellationToken ct)
    {
        var uri = request.TextDocument.Uri;
        _logger.LogDebug("Rename at {Uri} {Position} → '{NewName}'",
            uri, request.Position, request.NewName);

        var analysis = _cache.GetAnalysis(uri.ToString());
        if (analysis?.SymbolTable is null)
        {
            return null;
        }

        var symbol = analysis.SymbolTable.FindSymbolAtPosition(request.Position);
        if (symbol is null)
        {
            // With no resolved symbol, only the multi-file path can produce edits, so a server
            // without Pro support returns no rename here.
            if (_proFeatures?.CanHandleMultiFile != true)
            {
                return null;
            }

            // The raw identifier text at the cursor is used as the name to search for in other
            // files, since there is no symbol object to take it from.
            var procName = GpplIdentifierExtractor.GetIdentifierAtPosition(analysis.Snapshot, request.Position);
            if (procName is null || request.NewName is null)
            {
                return null;
            }

            // No local fallback exists in this branch, so a null result from the provider means no
            // rename at all.
            return await HandleMultiFileRenameAsync(uri, procName, request.NewName, null, ct).ConfigureAwait(false);
        }

        // System/ReadOnly symbols come from the IxraRix GPPL template, not the user's
        // file. Editing them would create invalid GPPL and is out of scope even for Pro.
        if (symbol.Modifiers.HasFlag(GpplSymbolModifiers.System) ||
            symbol.Modifiers.HasFlag(GpplSymbolModifiers.ReadOnly))
        {
            return null;
        }

        // The pattern depends on the symbol kind, so a procedure name must keep its '@' prefix.
        if (request.NewName is null || !IsValidIdentifier(request.NewName, symbol.Kind))
        {
            _logger.LogWarning("Rename rejected: invalid identifier for kind {Kind}", symbol.Kind);
            // The rejected name itself is logged only at debug level; the warning records just the
            // kind.
            _logger.LogDebug("Rename rejected identifier: '{NewName}' for kind {Kind}",
                request.NewName, symbol.Kind);
            return null;
        }

        // Route procedure and global variable renames to the multi-file path when Pro is available.
        if (_proFeatures?.CanHandleMultiFile == true &&
            (symbol.Kind == GpplSymbolKind.Procedure ||
             symbol.Scope.Kind == GpplScopeKind.Global))
        {
            // The in-file edit is built before the provider call so it can be returned if the
            // provider gives back no result.
            var localEdit = BuildLocalEdit(uri, symbol, request.NewName);
            return await HandleMultiFileRenameAsync(uri, symbol.Name, request.NewName, localEdit, ct).ConfigureAwait(false);
        }

        return BuildLocalEdit(uri, symbol, request.NewName);
    }

    private async Task<WorkspaceEdit?> HandleMultiFileRenameAsync(
        DocumentUri uri,
        string symbolName,
        string newName,
        WorkspaceEdit? localFallback,
        CancellationToken ct)
    {
        // The null-forgiving operator holds because both callers check CanHandleMultiFile on
        // _proFeatures first, which is false when it is null.
        var result = await _proFeatures!.RenameAcrossFilesAsync(uri, symbolName, newName, ct).ConfigureAwait(false);
        if (result is null)
        {
            return localFallback;
        }

        // A rejection returns null rather than the local fallback, so the editor applies no edits
        // at all.
        if (result.Status == MultiFileRenameStatus.Rejected)
        {
            _logger.LogInformation("Multi-file rename rejected: {Reason}", result.RejectReason);
            if (result.RejectReason is not null)
            {
                _server?.Window.ShowWarning(result.RejectReason);
            }
            return null;
        }

        // A skipped warning does not block the rename; the user is told and the provider's edit is
        // still returned.
        if (result.SkippedWarning is not null)
        {
            _server?.Window.ShowWarning(result.SkippedWarning);
        }

        return result.Edit;
    }

    private static WorkspaceEdit BuildLocalEdit(DocumentUri uri, GpplSymbol symbol, string newName)
    {
        var edits = BuildEdits(symbol, newName);
        return new WorkspaceEdit
        {
            Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
            {
                { uri, edits }
            }
        };
    }

    internal static List<TextEdit> BuildEdits(GpplSymbol symbol, string newName)
    {
        // Capacity covers every reference plus the definition, the most edits this method can add.
        var edits = new List<TextEdit>(symbol.References.Count + 1);
        var seen = new HashSet<(long StartLine, long StartChar, long EndLine, long EndChar)>();

        void AddIfNew(Range range)
        {
            // Ranges are compared by all four coordinates, so only an exact duplicate is dropped;
            // for example, a definition at (2,4)-(2,7) that also appears as a reference yields one
            // edit.
            var key = (range.Start.Line, range.Start.Character, range.End.Line, range.End.Character);
            if (!seen.Add(key))
            {
                return;
            }
            edits.Add(new TextEdit { Range = range, NewText = newName });
        }

        // The definition is added first, so it stays first in the list and a matching reference is
        // the one skipped.
        AddIfNew(symbol.DefinitionRange);
        foreach (var reference in symbol.References)
        {
            AddIfNew(reference.Range);
        }

        return edits;
    }

    /// <summary>
    /// GPPL identifiers are alphanumeric with underscores, but cannot start with a digit.
    /// Procedure names carry a leading '@' prefix.
    /// </summary>
    private static bool IsValidIdentifier(string name, GpplSymbolKind kind)
    {
        // For example "@Main" and "@_run2" pass as procedure names, "Main" fails for a procedure,
        // and "2x" or "a-b" fail for any kind.
        var pattern = kind == GpplSymbolKind.Procedure
            ? @"^@[a-zA-Z_][a-zA-Z0-9_]*$"
            : @"^[a-zA-Z_][a-zA-Z0-9_]*$";
        return Regex.IsMatch(name, pattern);
    }
}
