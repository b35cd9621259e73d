using Antlr4.Runtime;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;
using System.Linq;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Provides IntelliSense completions for GPPL documents: keywords, user/system procedures, variables, parameters.
/// Uses the cached parse tree and symbol index for fast suggestions.
/// </summary>
internal sealed class GpplCompletionHandler : CompletionHandlerBase
{
    private readonly ILogger<GpplCompletionHandler> _logger;
    private readonly GpplParseTreeCache _cache;
    private readonly IProFeatureProvider _proFeatures;
    private readonly GpplLocaleHolder _locale;

    private static readonly string[] Keywords = new[]
    {
    "if", "then", "elseif", "else", "endif",
    "while", "endw",
    "call", "endp", "return", "abort", "exit", "break",
    "integer", "numeric", "logical", "string",
    "print", "input", "trace",
    "inc",
    "true", "false",
    "and", "or", "not",
    "nb", "nl"
};

    private static readonly string[] ScopeKeywords = new[] { "global", "local" };

    public GpplCompletionHandler(
        ILogger<GpplCompletionHandler> logger,
        GpplParseTreeCache cache,
        GpplLocaleHolder locale,
        IProFeatureProvider proFeatures)
    {
        _logger = logger;
        _cache = cache;
        _locale = locale;
        _proFeatures = proFeatures;
    }

    protected override CompletionRegistrationOptions CreateRegistrationOptions(
       CompletionCapability capability,
       ClientCapabilities clientCapabilities) => new()
       {
           DocumentSelector = GpplConstants.DocumentSelector,
           TriggerCharacters = new Container<string>("@", ".", " "),
           ResolveProvider = false
       };

    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "Reliability",
        "CA2007:Consider calling ConfigureAwait on the awaited task",
        Justification = "LSP handler; no SynchronizationContext in console LSP host.")]
    public override async Task<CompletionList> Handle(CompletionParams request, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        _logger.LogDebug(
            "Completion at {Uri} {Line}:{Char}",
            request.TextDocument.Uri,
            request.Position.Line,
            request.Position.Character);

        var analysis = _cache.GetAnalysis(request.TextDocument.Uri.ToString());
        var afterCallKeyword = IsAfterCallKeyword(analysis, request.Position);

        // An explicit space trigger fires after every keyword + space. Return
        // empty so VSCode doesn't re-issue completions per token. Allow through when
        // the user typed `call ` (we need to show procedures there).
        if (IsSpaceTrigger(request.Context) && !afterCallKeyword)
            return new CompletionList(Enumerable.Empty<CompletionItem>());

        // Computed once per request and shared by every procedure item. It is null when there is
        // no analysis or the line is out of range, and then items get no TextEdit and the client
        // inserts by default.
        var replaceInfo = ComputeProcedureReplaceInfo(analysis, request.Position);

        var items = new List<CompletionItem>();

        // After `call ` we want procedures only — no keywords, no scope templates,
        // no parameters, no variables, no builtin functions.
        if (!afterCallKeyword)
        {
            foreach (var keyword in Keywords)
            {
                var keywordItem = new CompletionItem
                {
                    Label = keyword,
                    Kind = CompletionItemKind.Keyword,
                };
                // Accepting `call` re-opens the suggest widget so the procedure list shows up.
                if (keyword == "call")
                    keywordItem = keywordItem with
                    {
                        InsertText = "call ",
                        Command = new Command { Name = "editor.action.triggerSuggest", Title = "Trigger Suggest" },
                    };
                items.Add(keywordItem);
            }

            var l10n = _locale.L10n;
            foreach (var s in ScopeKeywords)
                items.Add(new CompletionItem
                {
                    Label = s,
                    Kind = CompletionItemKind.Keyword,
                    Detail = l10n.Get("completion.scope_detail", s),
                    InsertText = s + " ${1|integer,numeric,logical,string|} ${2:name}",
                    InsertTextFormat = InsertTextFormat.Snippet,
                });

            foreach (var fn in _locale.Builtins.Functions.Values)
                items.Add(BuildBuiltinFunctionItem(fn, l10n));
        }

        // System symbols (parameters + variables) only piggyback on the same analysis
        // we already fetched above.
        if (analysis?.SymbolTable != null)
        {
            var currentProcName = FindProcedureAtPosition(analysis.SymbolTable, request.Position);
            if (afterCallKeyword)
            {
                // Procedures only, every time. Skip scope lookup.
                foreach (var proc in analysis.SymbolTable.GetProcedures())
                {
                    var fullName = FormatInsertText(proc, analysis.SymbolTable);
                    items.Add(new CompletionItem
                    {
                        Label = proc.Name,
                        FilterText = StripAt(proc.Name),
                        Kind = CompletionItemKind.Function,
                        Detail = FormatSignature(proc, analysis.SymbolTable, _locale.L10n),
                        SortText = "0_" + proc.Name,
                        TextEdit = BuildProcTextEdit(replaceInfo, fullName),
                        InsertText = fullName,
                        InsertTextFormat = InsertTextFormat.Snippet,
                    });
                }
            }
            else
            {
                // Scope-aware: procedures, parameters and variables visible from the cursor.
                foreach (var symbol in analysis.SymbolTable.FindVisibleInScope(currentProcName))
                {
                    var isProc = symbol.Kind == GpplSymbolKind.Procedure;
                    items.Add(new CompletionItem
                    {
                        Label = symbol.Name,
                        // Strip leading `@` from procedures so `ge` matches both
                        // `getkeynumcol` and `@getkeynumcol`.
                        FilterText = isProc ? StripAt(symbol.Name) : null,
                        Kind = symbol.Kind switch
                        {
                            GpplSymbolKind.Procedure => CompletionItemKind.Function,
                            GpplSymbolKind.Parameter => CompletionItemKind.Variable,
                            GpplSymbolKind.Variable => CompletionItemKind.Variable,
                            _ => CompletionItemKind.Text,
                        },
                        Detail = isProc
                            ? FormatSignature(symbol, analysis.SymbolTable, _locale.L10n)
                            : FormatDetail(symbol, _locale.L10n),
                        Documentation = string.IsNullOrEmpty(symbol.Documentation)
                            ? null
                            : new MarkupContent
                            {
                                Kind = MarkupKind.Markdown,
                                Value = symbol.Documentation
                            },
                        // For procedures, replace only the identifier chars before
                        // the cursor — funneling them through the same edit path as system
                        // procedures keeps insertion working in every context.
                        TextEdit = isProc ? BuildProcTextEdit(replaceInfo, symbol.Name) : null,
                    });
                    // Checks cancellation once every 64 items added (Count & 0x3F == 0) rather
                    // than per item; the count includes every earlier section, so the checkpoints
                    // are not aligned to this loop.
                    if ((items.Count & 0x3F) == 0) ct.ThrowIfCancellationRequested();
                }
            }
        }

        // Add system variables
        var catalog = _locale.Catalog;
        var texts = _locale.L10n;
        if (!afterCallKeyword)
        {
            foreach (var (_, variable) in catalog.Variables)
            {
                items.Add(new CompletionItem
                {
                    Label = variable.Name,
                    Kind = CompletionItemKind.Variable,
                    Detail = texts.Get("completion.system_type", variable.Type.ToString().ToLowerInvariant()),
                    Documentation = string.IsNullOrEmpty(variable.Summary)
                        ? null
                        : new MarkupContent { Kind = MarkupKind.Markdown, Value = variable.Summary },
                    SortText = "2_" + variable.Name
                });
                if ((items.Count & 0x3F) == 0) ct.ThrowIfCancellationRequested();
            }

            foreach (var (_, proc) in catalog.Procedures)
            {
                items.Add(new CompletionItem
                {
                    Label = proc.Name,
                    FilterText = StripAt(proc.Name),
                    Kind = CompletionItemKind.Function,
                    Detail = texts.Get("completion.system_procedure"),
                    Documentation = string.IsNullOrEmpty(proc.Description)
                        ? null
                        : new MarkupContent { Kind = MarkupKind.Markdown, Value = proc.Description },
                    SortText = "2_" + proc.Name,
                    TextEdit = BuildProcTextEdit(replaceInfo, proc.Name),
                });
                if ((items.Count & 0x3F) == 0) ct.ThrowIfCancellationRequested();
            }

            // VMID variables bound to GUI fields; those already declared as
            // symbols in the document are skipped.
            if (analysis?.SymbolTable != null)
            {
                var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Names are compared case-insensitively, so a document symbol flagged Vmid hides
                // the matching GUI-bound entry regardless of case.
                foreach (var sym in analysis.SymbolTable.AllSymbols)
                {
                    if (sym.Modifiers.HasFlag(GpplSymbolModifiers.Vmid))
                        seenNames.Add(sym.Name);
                }

                foreach (var (key, v) in analysis.SymbolTable.VmidVariables)
                {
                    if (seenNames.Contains(v.GppName))
                        continue;

                    var typeStr = v.Type.ToString().ToLowerInvariant();
                    var docMd = BuildVmidDocMarkdown(v);
                    items.Add(new CompletionItem
                    {
                        Label = v.GppName,
                        Kind = CompletionItemKind.Variable,
                        Detail = texts.Get("completion.vmid_type", typeStr),
                        Documentation = docMd is null
                            ? null
                            : new MarkupContent { Kind = MarkupKind.Markdown, Value = docMd },
                        SortText = "1_" + v.GppName,
                    });
                    if ((items.Count & 0x3F) == 0) ct.ThrowIfCancellationRequested();
                }
            }
        }
        else
        {
            // `call ` prefix → system procedures only (already user-procedure-augmented above).
            foreach (var (_, proc) in catalog.Procedures)
            {
                items.Add(new CompletionItem
                {
                    Label = proc.Name,
                    FilterText = StripAt(proc.Name),
                    Kind = CompletionItemKind.Function,
                    Detail = texts.Get("completion.system_procedure"),
                    Documentation = string.IsNullOrEmpty(proc.Description)
                        ? null
                        : new MarkupContent { Kind = MarkupKind.Markdown, Value = proc.Description },
                    SortText = "1_" + proc.Name,
                    TextEdit = BuildProcTextEdit(replaceInfo, proc.Name),
                });
                if ((items.Count & 0x3F) == 0) ct.ThrowIfCancellationRequested();
            }
        }

        // Pro augments the local completion list with entities from other files.
        if (_proFeatures.CanHandleMultiFile && analysis is not null)
        {
            var extra = await _proFeatures
                .CompleteAcrossFilesAsync(
                    request.TextDocument.Uri,
                    GetPrefixAtCursor(analysis, request.Position),
                    ct)
                .ConfigureAwait(false);
            foreach (var ex in extra)
            {
                // After "call", cross-file items are limited to functions, matching the
                // procedures-only rule applied to local items.
                if (afterCallKeyword && ex.Kind != CompletionItemKind.Function)
                    continue;
                // '@'-prefixed cross-file procedures go through the same FilterText and
                // replace-range handling as local ones, so a typed '@' is not doubled.
                items.Add(ex.Kind == CompletionItemKind.Function && ex.Label.StartsWith('@')
                    ? ex with
                    {
                        FilterText = StripAt(ex.Label),
                        TextEdit = BuildProcTextEdit(replaceInfo, ex.Label),
                    }
                    : ex);
            }
        }

        // We return IsIncomplete = true whenever the user is typing an
        // identifier prefix of ≥2 chars and filtering dropped items — tells VSCode
        // to re-fetch on each keystroke. The ≥2 threshold skips the unhelpful
        // empty/single-char re-fetch.
        var prefixAtCursor = GetPrefixAtCursor(analysis, request.Position);
        // Filter by the typed prefix server-side too. The FilterText on procedure
        // items carries the @-stripped name so `ge` matches both `getkeynumcol`
        // and `@getkeynumcol`. Server-side filtering also reduces the response
        // size when the full system catalog is large.
        var filtered = FilterByPrefix(items, prefixAtCursor);
        // IsIncomplete is set only when at least one item was dropped and the prefix has 2 or more
        // chars. Because FilterByPrefix returns the whole list below 2 chars, Count equals Total
        // there, and the length test also keeps one-char prefixes from asking for a re-fetch.
        var retrigger = prefixAtCursor.Length >= 2 && filtered.Count < items.Count;

        _logger.LogDebug(
            "Completion: prefix='{Prefix}' returned {Count}/{Total} items (incomplete={Incomplete})",
            prefixAtCursor, filtered.Count, items.Count, retrigger);

        return new CompletionList(filtered, isIncomplete: retrigger);
    }

    /// <summary>
    /// ResolveProvider is false, so resolve returns the item unchanged.
    /// </summary>
    public override Task<CompletionItem> Handle(CompletionItem request, CancellationToken ct) =>
        Task.FromResult(request);

    /// <summary>
    /// Identifier chars immediately before the cursor on the current line. Used both
    /// as the server-side filter and the prefix passed to cross-file completion.
    /// <c>@</c> is included so typing <c>@</c> narrows the list to procedures.
    /// </summary>
    private static string GetPrefixAtCursor(GpplDocumentAnalysis? analysis, Position pos)
    {
        if (analysis is null) return string.Empty;
        var lines = analysis.Snapshot.Lines;
        var line = pos.Line;
        if (line < 0 || line >= lines.Length) return string.Empty;
        var text = lines[line];
        var endCol = Math.Min(pos.Character, text.Length);
        var startCol = endCol;
        while (startCol > 0 && IsPrefixChar(text[startCol - 1])) startCol--;
        return startCol >= endCol ? string.Empty : text[startCol..endCol];
    }

    private static bool IsPrefixChar(char c) =>
        char.IsLetterOrDigit(c) || c == '_' || c == '@';

    private static bool IsSpaceTrigger(CompletionContext? ctx) =>
        ctx is not null
        && ctx.TriggerKind == CompletionTriggerKind.TriggerCharacter
        && ctx.TriggerCharacter == " ";

    /// <summary>
    /// Filters items by the typed identifier-prefix. Empty prefix and single-char
    /// prefix return everything. For ≥2 char prefixes, an item matches if its
    /// <see cref="CompletionItem.FilterText"/> (or Label fallback) contains the
    /// prefix (or the prefix without a leading <c>@</c>) at any position,
    /// case-insensitive.
    /// </summary>
    private static List<CompletionItem> FilterByPrefix(List<CompletionItem> items, string prefix)
    {
        // Empty and one-char prefixes skip server-side filtering entirely and leave ranking to the
        // client.
        if (prefix.Length < 2) return items;
        // For the prefix "@ge", stripped is "ge", so FilterText "getkeynumcol" still matches. For
        // a prefix of only "@" the method has already returned above, but the Length check below
        // still guards an empty stripped string, which Contains would match against everything.
        var stripped = prefix.StartsWith('@') ? prefix[1..] : prefix;
        var filtered = new List<CompletionItem>(items.Count);
        foreach (var item in items)
        {
            var matchKey = !string.IsNullOrEmpty(item.FilterText) ? item.FilterText! : item.Label;
            // Matching is substring and case-insensitive, not starts-with: "nu" keeps both
            // "numeric" and "getkeynumcol".
            if (matchKey.Contains(prefix, StringComparison.OrdinalIgnoreCase)
                || (stripped.Length > 0 && matchKey.Contains(stripped, StringComparison.OrdinalIgnoreCase)))
                filtered.Add(item);
        }
        return filtered;
    }

    /// <summary>
    /// Returns the procedure name containing the cursor position, or null if not inside a procedure.
    /// </summary>
    private static string? FindProcedureAtPosition(GpplSymbolTable table, Position position) =>
        table.FindProcedureAtPosition(position)?.Name;

    /// <summary>
    /// True iff the cursor sits after the word <c>call</c>, followed by whitespace
    /// and optionally a partially typed identifier. Drives both item filtering
    /// (procedures only) and the space-trigger pre-filter.
    /// </summary>
    private static bool IsAfterCallKeyword(GpplDocumentAnalysis? analysis, Position position)
    {
        if (analysis is null) return false;
        var lines = analysis.Snapshot.Lines;
        var line = position.Line;
        if (line >= lines.Length) return false;
        var text = lines[line];
        var endCol = Math.Min(position.Character, text.Length);
        // "call" alone needs 4 chars, so a cursor before column 4 can never follow it.
        if (endCol < 4) return false; // can't fit `call`
        var span = text.AsSpan(0, endCol);
        var i = endCol - 1;
        // Walk back through the identifier being typed (letters/digits/_/@)
        while (i >= 0 && (char.IsLetterOrDigit(span[i]) || span[i] == '_' || span[i] == '@')) i--;
        // Skip whitespace between `call` and the identifier
        while (i >= 0 && char.IsWhiteSpace(span[i])) i--;
        // i now points at the last char of a possible `call`; need at least 4 chars to fit it.
        if (i < 3) return false;
        if (!IsCallAt(span, i - 3)) return false;
        // Require whitespace before `call` (or start-of-line) for word-boundary safety.
        var before = i - 4;
        // A negative 'before' means "call" starts at column 0, which is accepted as a word
        // boundary.
        if (before >= 0 && !char.IsWhiteSpace(span[before])) return false;
        // Reject the match when the line is itself inside a `;` comment or a
        // `"…"` / `'…'` string — a commenting-out phrase like
        // `; previously call …` should not flip the completion engine
        // into procedure-only mode.
        return !EndsInsideStringOrComment(span);
    }

    /// <summary>
    /// True when walking the span while tracking string-literal state ends up
    /// inside a string, or when a <c>;</c> comment starts outside a string.
    /// </summary>
    private static bool EndsInsideStringOrComment(ReadOnlySpan<char> text)
    {
        char inString = '\0';
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (inString != '\0')
            {
                // A backslash inside a string skips the next char, so an escaped quote does not
                // close the literal.
                if (ch == '\\') { i++; continue; }
                if (ch == inString) inString = '\0';
                continue;
            }
            // Any ';' outside a string counts as the start of a comment, even mid-line, so
            // everything after it is treated as comment text.
            if (ch == ';') return true; // start-of-line comment
            if (ch is '"' or '\'') inString = ch;
        }
        // An unterminated quote before the cursor means the cursor is inside a string.
        return inString != '\0';
    }

    private static bool IsCallAt(ReadOnlySpan<char> text, int start) =>
        start >= 0
        && start + 4 <= text.Length
        && (text[start] == 'c' || text[start] == 'C')
        && (text[start + 1] == 'a' || text[start + 1] == 'A')
        && (text[start + 2] == 'l' || text[start + 2] == 'L')
        && (text[start + 3] == 'l' || text[start + 3] == 'L');

    /// <summary>
    /// Removes a leading <c>@</c> from a procedure name. Used for FilterText so
    /// VSCode's filter matches the name whether or not <c>@</c> was typed, and
    /// for the inserted text when an <c>@</c> already sits in the buffer.
    /// </summary>
    private static string StripAt(string name) =>
        name.StartsWith('@') ? name[1..] : name;

    /// <summary>
    /// The range to replace when inserting a procedure completion. Covers
    /// the identifier chars immediately before the cursor; if that range is preceded
    /// by an `@`, the leading `@` is dropped from the inserted text because it would
    /// duplicate the one already sitting in the buffer.
    /// </summary>
    private readonly struct ProcReplaceInfo
    {
        public Range Range { get; init; }
        public bool AtPrefixInBuffer { get; init; }
    }

    /// <summary>
    /// Replace range for a procedure completion: the identifier chars immediately
    /// before the cursor. Computed once per request.
    /// </summary>
    private static ProcReplaceInfo? ComputeProcedureReplaceInfo(
        GpplDocumentAnalysis? analysis, Position cursor)
    {
        if (analysis is null) return null; // no buffer context — let client default-insert
        var lines = analysis.Snapshot.Lines;
        var line = cursor.Line;
        if (line >= lines.Length) return null;
        var text = lines[line];
        var endCol = Math.Min(cursor.Character, text.Length);
        var startCol = endCol;
        while (startCol > 0 && (char.IsLetterOrDigit(text[startCol - 1]) || text[startCol - 1] == '_')) startCol--;
        var atInBuffer = startCol > 0 && text[startCol - 1] == '@';
        return new ProcReplaceInfo
        {
            Range = new Range(new Position(cursor.Line, startCol), new Position(cursor.Line, endCol)),
            AtPrefixInBuffer = atInBuffer,
        };
    }

    private static TextEditOrInsertReplaceEdit? BuildProcTextEdit(ProcReplaceInfo? info, string fullName)
    {
        if (info is null) return null;
        // A name without a leading '@' passes through StripAt unchanged, so only '@'-prefixed
        // names are shortened when the buffer already holds one.
        var newText = info.Value.AtPrefixInBuffer ? StripAt(fullName) : fullName;
        return new TextEdit { Range = info.Value.Range, NewText = newText };
    }

    private static CompletionItem BuildBuiltinFunctionItem(BuiltinFunction fn, L10n l10n)
    {
        var categoryKey = fn.Category switch
        {
            BuiltinCategory.Numeric => "completion.numeric_function",
            BuiltinCategory.String => "completion.string_function",
            BuiltinCategory.Logical => "completion.logical_function",
            BuiltinCategory.Get => "completion.get_function",
            _ => "",
        };
        // An unmapped category gives an empty Detail instead of a localization lookup with an
        // empty key.
        var detail = categoryKey.Length == 0 ? "" : l10n.Get(categoryKey);

        // Compose insertText: plain name for parenless, parens skeleton otherwise.
        var (insertText, hasPlaceholders) = ComposeBuiltinInsertion(fn);

        return new CompletionItem
        {
            Label = fn.Name,
            Kind = CompletionItemKind.Function,
            Detail = detail,
            Documentation = string.IsNullOrEmpty(fn.Summary)
                ? null
                : new MarkupContent { Kind = MarkupKind.Markdown, Value = fn.Summary },
            InsertText = insertText,
            InsertTextFormat = hasPlaceholders ? InsertTextFormat.Snippet : InsertTextFormat.PlainText,
        };
    }

    private static (string Text, bool IsSnippet) ComposeBuiltinInsertion(BuiltinFunction fn)
    {
        if (fn.Parenless)
        {
            // Parenless functions insert just their name.
            return (fn.Name, false);
        }

        // Optional parameters get no slot, so a function whose parameters are all optional inserts
        // bare parentheses.
        var requiredParams = fn.Parameters.Where(p => !p.Optional).ToList();
        if (requiredParams.Count == 0)
        {
            // No required params (e.g. currentsetup): insert an empty parens pair.
            return (fn.Name + "()", true);
        }

        // First selected placeholder gets TM_SELECTED_TEXT as default, giving the
        // "type-through" UX (selected text replaces placeholder text on first edit).
        var paramSlots = string.Join(", ", requiredParams.Select((p, i) =>
            i == 0 ? $"${{TM_SELECTED_TEXT:${{{i + 1}:{p.Name}}}}}" : $"${{{i + 1}:{p.Name}}}"));
        return (fn.Name + "(" + paramSlots + ")", true);
    }

    private static string FormatSignature(GpplSymbol proc, GpplSymbolTable table, L10n l10n)
    {
        var parameters = table.GetParametersForProcedure(proc.Name);
        if (parameters.Count == 0)
            return l10n.Get("completion.procedure_no_params");
        var paramList = string.Join(", ", parameters.Select(p =>
            p.Type.ToString().ToLowerInvariant() + " " + p.Name));
        return $"({paramList})";
    }

    private static string FormatInsertText(GpplSymbol proc, GpplSymbolTable table)
    {
        var parameters = table.GetParametersForProcedure(proc.Name);
        if (parameters.Count == 0)
            return proc.Name;
        var paramNames = string.Join(", ", parameters.Select((p, i) => $"${{{i + 1}:{p.Name}}}"));
        return $"{proc.Name}({paramNames})";
    }

    private static string FormatDetail(GpplSymbol symbol, L10n l10n)
    {
        // Unknown types print as an empty type string inside the localized detail.
        var typeStr = symbol.Type == GpplType.Unknown ? "" : symbol.Type.ToString().ToLowerInvariant();
        // Vmid takes precedence over Kind, so a Vmid parameter or variable shows the VMID label
        // instead of its scope label.
        if (symbol.Modifiers.HasFlag(GpplSymbolModifiers.Vmid))
            return l10n.Get("completion.vmid_type", typeStr);
        return symbol.Kind switch
        {
            GpplSymbolKind.Procedure => l10n.Get("completion.procedure"),
            GpplSymbolKind.Parameter => l10n.Get("completion.parameter", typeStr),
            GpplSymbolKind.Variable => l10n.Get(symbol.Scope.Kind == GpplScopeKind.Global ? "completion.global" : "completion.local", typeStr),
            _ => typeStr,
        };
    }

    /// <summary>
    /// Compose the IntelliSense tooltip for a VMID variable from the parsed
    /// GUI metadata: GUI name first, then the description (joined with " — "
    /// so the popup stays single-paragraph).
    /// Returns null when there's no signal worth displaying.
    /// </summary>
    private static string? BuildVmidDocMarkdown(GpplVmidVariable v)
    {
        var bits = new List<string>(2);
        if (!string.IsNullOrWhiteSpace(v.GuiName)) bits.Add(v.GuiName);
        // A description equal to the GUI name is dropped so the tooltip does not repeat it.
        if (!string.IsNullOrWhiteSpace(v.Description) && v.Description != v.GuiName)
            bits.Add(v.Description);
        if (bits.Count == 0) return null;
        return string.Join(" — ", bits);
    }
}
