/*
 * Builds the editor outline for a document from its cached symbol table and its raw lines.
 * Non-procedure symbols are first placed under their owning procedure or kept as top-level
 * globals. Procedures then become items carrying those children, and region blocks found by
 * scanning the lines become namespace items. BuildOutlineTree merges the three lists by line span
 * so that each item nests inside the innermost region or procedure enclosing it. Materialize then
 * turns the result into DocumentSymbol trees whose children are sorted by position. Detail texts
 * come from the locale holder, so the labels follow the current language.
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
/// textDocument/documentSymbol — "Go to Symbol in File" and editor outline
/// (named region blocks, then procedures and globals).
/// </summary>
internal sealed class GpplDocumentSymbolHandler : DocumentSymbolHandlerBase
{
    private readonly ILogger<GpplDocumentSymbolHandler> _logger;
    private readonly GpplParseTreeCache _cache;
    private readonly GpplLocaleHolder _locale;

    public GpplDocumentSymbolHandler(
        ILogger<GpplDocumentSymbolHandler> logger,
        GpplParseTreeCache cache,
        GpplLocaleHolder locale)
    {
        _logger = logger;
        _cache  = cache;
        _locale = locale;
    }

    protected override DocumentSymbolRegistrationOptions CreateRegistrationOptions(
        DocumentSymbolCapability capability,
        ClientCapabilities clientCapabilities)
    {
        return new DocumentSymbolRegistrationOptions
        {
            DocumentSelector = GpplConstants.DocumentSelector
        };
    }

    public override Task<SymbolInformationOrDocumentSymbolContainer?> Handle(
        DocumentSymbolParams request,
        CancellationToken ct)
    {
        var uri = request.TextDocument.Uri;
        _logger.LogDebug("DocumentSymbol for {Uri}", uri);

        var analysis = _cache.GetAnalysis(uri.ToString());
        if (analysis?.SymbolTable == null)
        {
            return Task.FromResult<SymbolInformationOrDocumentSymbolContainer?>(null);
        }

        // Build hierarchical structure instead of flat list
        var symbolTable = analysis.SymbolTable;
        // The procedure list is materialised once because FindOwnerProcedure scans it for every
        // symbol and the item loop walks it again.
        var procs = symbolTable.GetProcedures().ToList();
        // Keys ignore case so that a procedure name taken from a symbol's scope finds its list
        // whatever casing the declaration used.
        var procSymbols = new Dictionary<string, List<DocumentSymbol>>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in procs)
        {
            procSymbols[p.Name] = new List<DocumentSymbol>();
        }

        // Top-level globals (outside procedures)
        var topGlobals = new List<OutlineItem>();

        // First pass: attach parameters and locals to their owning procedures.
        foreach (var sym in symbolTable.AllSymbols)
        {
            // Procedures are skipped here because they become outline items of their own further
            // down.
            if (sym.Kind == GpplSymbolKind.Procedure)
            {
                continue;
            }

            var owner = FindOwnerProcedure(sym, procs);
            // Parameters are tagged TypeParameter and every other symbol Variable. The procedure
            // loop below relies on that tag to count parameters. Both the full range and the
            // selection range are the definition range.
            var childSym = new DocumentSymbol
            {
                Name = sym.Name,
                Detail = FormatDetail(sym, _locale.L10n),
                Kind = sym.Kind == GpplSymbolKind.Parameter ? OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.TypeParameter
                                                            : OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Variable,
                Range = sym.DefinitionRange,
                SelectionRange = sym.DefinitionRange
            };
            // Owner always comes from procs, so its name is guaranteed to be a key in procSymbols.
            if (owner != null)
            {
                procSymbols[owner.Name].Add(childSym);
            }
            else
            {
                // A global gets a one-line span at its definition line, so during nesting it lands
                // under whichever region or procedure covers that line.
                int line = sym.DefinitionRange.Start.Line;
                topGlobals.Add(OutlineItem.FromSymbol(childSym, line, line));
            }
        }

        var procItems = new List<OutlineItem>(procs.Count);
        foreach (var proc in procs)
        {
            var children = procSymbols[proc.Name];
            var paramCount = children.Count(c => c.Kind == OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.TypeParameter);
            // The detail shows the parameter count only when there is at least one, as localized
            // text with the count passed as its argument.
            var procDetail = paramCount > 0 ? _locale.L10n.Get("symbol.params", paramCount) : null;
            // FullRange covers the whole body when it is known. Without it the item spans only its
            // definition lines, so only items on those lines can nest beneath it.
            var procRange = proc.FullRange ?? proc.DefinitionRange;
            procItems.Add(new OutlineItem(
                proc.Name,
                procDetail,
                OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Function,
                procRange,
                proc.DefinitionRange,
                procRange.Start.Line,
                procRange.End.Line,
                children));
        }

        var lines = analysis.Snapshot.Lines;
        var regionBlocks = GpplRegionScanner.Scan(lines);
        var regionItems = new List<OutlineItem>(regionBlocks.Count);
        foreach (var block in regionBlocks)
        {
            // A region's range ends at the end of its last line, without counting a trailing
            // carriage return. If EndLine lies past the last line, column 0 is used.
            var endCol = block.EndLine < lines.Length ? lines[block.EndLine].TrimEnd('\r').Length : 0;
            regionItems.Add(new OutlineItem(
                block.DisplayName,
                null,
                OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Namespace,
                block.GetRange(endCol),
                block.SelectionRange,
                block.StartLine,
                block.EndLine));
        }

        var tree = BuildOutlineTree(regionItems, procItems, topGlobals);
        var containers = tree.Select(s => new SymbolInformationOrDocumentSymbol(s)).ToList();

        return Task.FromResult<SymbolInformationOrDocumentSymbolContainer?>(new SymbolInformationOrDocumentSymbolContainer(containers));
    }

    /// <summary>
    /// Merges region, procedure, and top-level global outline entries into one tree.
    /// Regions nest by line range; parameters stay under procedures; globals stay flat.
    /// </summary>
    private static List<DocumentSymbol> BuildOutlineTree(
        List<OutlineItem> regions,
        List<OutlineItem> procedures,
        List<OutlineItem> globals)
    {
        var combined = new List<OutlineItem>(regions.Count + procedures.Count + globals.Count);
        combined.AddRange(regions);
        combined.AddRange(procedures);
        combined.AddRange(globals);
        combined.Sort((a, b) =>
        {
            int cmp = a.StartLine.CompareTo(b.StartLine);
            return cmp != 0 ? cmp : b.EndLine.CompareTo(a.EndLine);
        });

        var roots = new List<OutlineItem>();
        var stack = new Stack<OutlineItem>();

        foreach (var item in combined)
        {
            while (stack.Count > 0 && !Contains(stack.Peek(), item))
            {
                stack.Pop();
            }

            if (stack.Count == 0)
            {
                roots.Add(item);
            }
            else
            {
                stack.Peek().Nested.Add(item);
            }

            // Only procedures and regions can hold nested items; globals are never pushed, so
            // nothing ever nests under a global.
            if (item.Kind == OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Function
                || item.Kind == OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind.Namespace)
            {
                stack.Push(item);
            }
        }

        return roots.Select(Materialize).ToList();
    }

    private static DocumentSymbol Materialize(OutlineItem item)
    {
        var children = new List<DocumentSymbol>();
        // Seed children are a procedure's parameters and locals from the first pass, already built
        // as DocumentSymbols.
        if (item.SeedChildren is { Count: > 0 })
        {
            children.AddRange(item.SeedChildren);
        }
        foreach (var nested in item.Nested)
        {
            children.Add(Materialize(nested));
        }
        // Seed and nested children are interleaved by position, ordered by start line and then by
        // start character.
        children.Sort((a, b) =>
        {
            int cmp = a.Range.Start.Line.CompareTo(b.Range.Start.Line);
            return cmp != 0 ? cmp : a.Range.Start.Character.CompareTo(b.Range.Start.Character);
        });

        // An item without children gets null Children rather than an empty container.
        return new DocumentSymbol
        {
            Name = item.Name,
            Detail = item.Detail,
            Kind = item.Kind,
            Range = item.Range,
            SelectionRange = item.SelectionRange,
            Children = children.Count > 0 ? new Container<DocumentSymbol>(children) : null
        };
    }

    private static bool Contains(OutlineItem parent, OutlineItem child)
    {
        // Both ends are inclusive, so an item with exactly the same lines as an open container
        // nests inside it.
        return parent.StartLine <= child.StartLine && parent.EndLine >= child.EndLine;
    }

    private static GpplSymbol? FindOwnerProcedure(GpplSymbol sym, List<GpplSymbol> procedures)
    {
        // An explicit owning procedure name settles the owner on its own. If no procedure has that
        // name the result is null, and the line-range fallback is never tried.
        if (sym.Scope.OwningProcedure != null)
        {
            return procedures.FirstOrDefault(p =>
                string.Equals(p.Name, sym.Scope.OwningProcedure, StringComparison.OrdinalIgnoreCase));
        }

        // Fall back: symbol defined inside a procedure by line range.
        int symLine = sym.DefinitionRange.Start.Line;
        // The first procedure whose full range covers the definition line wins; procedures without
        // a full range are skipped.
        foreach (var proc in procedures)
        {
            if (proc.FullRange == null)
            {
                continue;
            }

            if (symLine >= proc.FullRange.Start.Line && symLine <= proc.FullRange.End.Line)
            {
                return proc;
            }
        }

        return null;
    }

    private static string FormatDetail(GpplSymbol sym, L10n l10n)
    {
        // An unknown type contributes an empty string; any other type shows its enum name in lower
        // case.
        string type = sym.Type != GpplType.Unknown ? sym.Type.ToString().ToLowerInvariant() : "";
        string scopeLabel = sym.Scope.Kind == GpplScopeKind.Global ? l10n.Get("symbol.global") : l10n.Get("symbol.local");

        // A parameter's detail is only its type, which may be empty.
        if (sym.Kind == GpplSymbolKind.Parameter)
        {
            return type;
        }

        // Trim removes the trailing space when the type is empty, leaving only the localized scope
        // label.
        return $"{scopeLabel} {type}".Trim();
    }

    /// <summary>
    /// Intermediate node for the merge. StartLine and EndLine drive nesting, Range and
    /// SelectionRange go to the client, SeedChildren holds prebuilt children, and BuildOutlineTree
    /// fills Nested.
    /// </summary>
    private sealed class OutlineItem
    {
        public string Name { get; }
        public string? Detail { get; }
        public OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind Kind { get; }
        public OmniSharp.Extensions.LanguageServer.Protocol.Models.Range Range { get; }
        public OmniSharp.Extensions.LanguageServer.Protocol.Models.Range SelectionRange { get; }
        public int StartLine { get; }
        public int EndLine { get; }
        public List<DocumentSymbol>? SeedChildren { get; }
        public List<OutlineItem> Nested { get; } = new();

        public OutlineItem(
            string name,
            string? detail,
            OmniSharp.Extensions.LanguageServer.Protocol.Models.SymbolKind kind,
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Range range,
            OmniSharp.Extensions.LanguageServer.Protocol.Models.Range selectionRange,
            int startLine,
            int endLine,
            List<DocumentSymbol>? seedChildren = null)
        {
            Name = name;
            Detail = detail;
            Kind = kind;
            Range = range;
            SelectionRange = selectionRange;
            StartLine = startLine;
            EndLine = endLine;
            SeedChildren = seedChildren;
        }

        /// <summary>
        /// Used for top-level globals, so it carries no seed children.
        /// </summary>
        public static OutlineItem FromSymbol(DocumentSymbol symbol, int startLine, int endLine)
        {
            return new OutlineItem(
                symbol.Name,
                symbol.Detail,
                symbol.Kind,
                symbol.Range,
                symbol.SelectionRange,
                startLine,
                endLine);
        }
    }
}
