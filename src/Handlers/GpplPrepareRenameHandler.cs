using System.Threading;
using System.Threading.Tasks;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Validates rename requests before the editor shows the rename input box.
/// Returns the range of the symbol occurrence under the cursor (so VS Code
/// can pre-fill and position the input) or null if the position has no rename
/// target — e.g. cursor on whitespace, a keyword, or a system/read-only symbol.
/// </summary>
internal sealed class GpplPrepareRenameHandler : PrepareRenameHandlerBase
{
    private readonly GpplParseTreeCache _cache;
    private readonly IProFeatureProvider? _proFeatures;

    public GpplPrepareRenameHandler(GpplParseTreeCache cache, IProFeatureProvider? proFeatures = null)
    {
        _cache = cache;
        _proFeatures = proFeatures;
    }

    protected override RenameRegistrationOptions CreateRegistrationOptions(
        RenameCapability capability,
        ClientCapabilities clientCapabilities) =>
        new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            PrepareProvider = true
        };

    /// <summary>
    /// This applies the same null checks and System/ReadOnly filter as the rename handler, so the
    /// input box never opens for a rename that would be refused.
    /// </summary>
    public override Task<RangeOrPlaceholderRange?> Handle(
        PrepareRenameParams request,
        CancellationToken ct)
    {
        var analysis = _cache.GetAnalysis(request.TextDocument.Uri.ToString());
        if (analysis?.SymbolTable is null)
        {
            return Task.FromResult<RangeOrPlaceholderRange?>(null);
        }

        var symbol = analysis.SymbolTable.FindSymbolAtPosition(request.Position);
        if (symbol is null)
        {
            // As in the rename handler, an identifier this file does not resolve can still be
            // renamed by the multi-file path; the editor then takes the word at the cursor.
            return Task.FromResult<RangeOrPlaceholderRange?>(
                _proFeatures?.CanHandleMultiFile == true &&
                GpplIdentifierExtractor.GetIdentifierAtPosition(analysis.Snapshot, request.Position) is not null
                    ? new RangeOrPlaceholderRange(new RenameDefaultBehavior { DefaultBehavior = true })
                    : null);
        }

        if (symbol.Modifiers.HasFlag(GpplSymbolModifiers.System) ||
            symbol.Modifiers.HasFlag(GpplSymbolModifiers.ReadOnly))
        {
            return Task.FromResult<RangeOrPlaceholderRange?>(null);
        }

        // Default to the definition; a reference under the cursor takes its place.
        var target = symbol.DefinitionRange;
        // The first reference that contains the cursor wins. If none contains it, the definition
        // range is used even when the cursor is outside it.
        foreach (var reference in symbol.References)
        {
            if (ContainsPosition(reference.Range, request.Position))
            {
                target = reference.Range;
                break;
            }
        }

        // The placeholder is the symbol name rather than the text at the range.
        var result = new RangeOrPlaceholderRange(new PlaceholderRange
        {
            Range = target,
            Placeholder = symbol.Name
        });

        return Task.FromResult<RangeOrPlaceholderRange?>(result);
    }

    /// <summary>
    /// Both ends are inclusive. A cursor just past the last character, such as character 7 for a
    /// range 3 to 7, still counts as inside.
    /// </summary>
    private static bool ContainsPosition(Range range, Position position)
    {
        if (position.Line < range.Start.Line || position.Line > range.End.Line)
        {
            return false;
        }
        if (position.Line == range.Start.Line && position.Character < range.Start.Character)
        {
            return false;
        }
        if (position.Line == range.End.Line && position.Character > range.End.Character)
        {
            return false;
        }
        return true;
    }
}
