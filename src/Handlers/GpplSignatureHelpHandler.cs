using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Handles textDocument/signatureHelp requests to show parameter information while
/// typing a call. Fires on '(' and ',' and re-triggers after each keystroke comma.
///
/// Resolution order:
/// 1. @FuncName  — call to a user procedure (GPPL convention: @ prefix)
/// 2. Bare Name  — call to a builtin function (localization bundle)
///
/// Returns null (no popup) when the cursor is inside a string literal or the
/// call target cannot be resolved.
/// </summary>
internal sealed class GpplSignatureHelpHandler : SignatureHelpHandlerBase
{
    private readonly ILogger<GpplSignatureHelpHandler> _logger;
    private readonly GpplParseTreeCache _cache;
    private readonly GpplLocaleHolder _locale;

    public GpplSignatureHelpHandler(
        ILogger<GpplSignatureHelpHandler> logger,
        GpplParseTreeCache cache,
        GpplLocaleHolder locale)
    {
        _logger = logger;
        _cache = cache;
        _locale = locale;
    }

    protected override SignatureHelpRegistrationOptions CreateRegistrationOptions(
        SignatureHelpCapability capability, ClientCapabilities clientCapabilities) =>
        new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            TriggerCharacters = new Container<string>("(", ","),
            RetriggerCharacters = new Container<string>(","),
        };

    public override Task<SignatureHelp?> Handle(SignatureHelpParams request, CancellationToken ct)
    {
        var uri = request.TextDocument.Uri;
        _logger.LogDebug("SignatureHelp for {Uri} at {Position}", uri, request.Position);

        var analysis = _cache.GetAnalysis(uri.ToString());
        if (analysis is null)
            return Task.FromResult<SignatureHelp?>(null);

        var lines = analysis.Snapshot.Lines;
        var line     = request.Position.Line;
        var charIdx  = request.Position.Character;

        if (line >= lines.Length) return Task.FromResult<SignatureHelp?>(null);
        var lineText = lines[line];
        // A position past the end of the line scans the whole line instead of indexing out of
        // range.
        if (charIdx > lineText.Length) charIdx = lineText.Length;

        var ctx = FindCallContext(lineText, charIdx);
        if (ctx is null) return Task.FromResult<SignatureHelp?>(null);

        var (name, activeParam) = ctx.Value;

        // The '@' stays in the name, so the symbol lookup uses it exactly as typed.
        if (name.StartsWith('@'))
            return Task.FromResult<SignatureHelp?>(BuildProcedureSignature(analysis, name, activeParam));

        return Task.FromResult<SignatureHelp?>(BuildBuiltinSignature(name, activeParam));
    }

    // ── Procedure signature ──────────────────────────────────────────────────

    private static SignatureHelp? BuildProcedureSignature(
        GpplDocumentAnalysis analysis, string procName, int activeParam)
    {
        var procSyms = analysis.SymbolTable?.FindByName(procName);
        if (procSyms is null || procSyms.Count == 0) return null;

        // The name may also match symbols of other kinds; only a procedure yields a signature.
        var proc = procSyms.FirstOrDefault(s => s.Kind == GpplSymbolKind.Procedure);
        if (proc is null) return null;

        // Parameters are matched to the procedure by name, ignoring case, and their order in
        // AllSymbols sets the order in the label.
        var parameters = analysis.SymbolTable!.AllSymbols
            .Where(s => s.Kind == GpplSymbolKind.Parameter &&
                        string.Equals(s.Scope.OwningProcedure, proc.Name, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (parameters.Count == 0) return null;

        var paramLabels = parameters.Select(p => $"{p.Type.ToString().ToLowerInvariant()} {p.Name}").ToList();
        var label = $"{proc.Name}({string.Join(", ", paramLabels)})";
        var paramInfos = paramLabels.Select(pl => new ParameterInformation { Label = pl }).ToArray();

        var sigInfo = new SignatureInformation
        {
            Label         = label,
            Documentation = $"Procedure {proc.Name}",
            Parameters    = new Container<ParameterInformation>(paramInfos),
        };

        return new SignatureHelp
        {
            Signatures      = new Container<SignatureInformation>(sigInfo),
            ActiveSignature = 0,
            ActiveParameter = Math.Min(activeParam, parameters.Count - 1),
        };
    }

    // ── Builtin signature ────────────────────────────────────────────────────

    private SignatureHelp? BuildBuiltinSignature(string name, int activeParam)
    {
        var fn = _locale.Builtins.Find(name);
        // Parenless builtins and builtins without parameters show no popup.
        if (fn is null || fn.Parenless || fn.Parameters.Count == 0) return null;

        var paramLabels = fn.Parameters.Select(BuildParamLabel).ToList();
        var label = $"{fn.Name}({string.Join(", ", paramLabels)})";
        var paramInfos = paramLabels.Select(pl => new ParameterInformation { Label = pl }).ToArray();

        // Falls back to the function name so the documentation is never empty.
        var docText = string.IsNullOrEmpty(fn.Summary) ? fn.Name : fn.Summary;
        var sigInfo = new SignatureInformation
        {
            Label         = label,
            Documentation = new StringOrMarkupContent(new MarkupContent { Kind = MarkupKind.Markdown, Value = docText }),
            Parameters    = new Container<ParameterInformation>(paramInfos),
        };

        return new SignatureHelp
        {
            Signatures      = new Container<SignatureInformation>(sigInfo),
            ActiveSignature = 0,
            ActiveParameter = Math.Min(activeParam, fn.Parameters.Count - 1),
        };
    }

    private static string BuildParamLabel(BuiltinParameter p)
    {
        // Types not listed here are shown as "any".
        var typePart  = p.Type switch
        {
            GpplType.Numeric  => "numeric",
            GpplType.Integer  => "integer",
            GpplType.String   => "string",
            GpplType.Logical  => "logical",
            _                 => "any",
        };
        var nameLabel = $"{typePart} {p.Name}";
        // Optional parameters appear in brackets, e.g. "[integer n]".
        return p.Optional ? $"[{nameLabel}]" : nameLabel;
    }

    // ── Call context detection ───────────────────────────────────────────────

    /// <summary>
    /// Scans backwards from <paramref name="cursor"/> to find an unmatched '(' and
    /// the identifier immediately before it. Skips over '(' / ')' / ',' that appear
    /// inside string literals on the same line. Returns null if the cursor is inside
    /// a string literal or no enclosing call is found.
    /// Does not cross line boundaries.
    /// </summary>
    private static (string Name, int ActiveParamIndex)? FindCallContext(string lineText, int cursor)
    {
        var inString = BuildStringMask(lineText, cursor, out var cursorInString);
        if (cursorInString) return null;
        var depth = 0;
        var paramIdx = 0;

        // Scanning right to left, each ')' raises depth and its matching '(' lowers it, so commas
        // inside nested calls are not counted. Example: "f(a, g(b, c), d" with the cursor at the
        // end gives name f and index 2.
        for (var i = cursor - 1; i >= 0; i--)
        {
            if (inString[i]) continue;

            var ch = lineText[i];

            if (ch == ')') { depth++; continue; }

            if (ch == '(')
            {
                if (depth > 0) { depth--; continue; }

                // Unmatched '(' — scan backwards for function name.
                var nameEnd = i - 1;
                while (nameEnd >= 0 && lineText[nameEnd] == ' ') nameEnd--;
                // The '(' is at line start or preceded only by spaces.
                if (nameEnd < 0) return null;

                var nameStart = nameEnd;
                while (nameStart >= 0 && (char.IsLetterOrDigit(lineText[nameStart]) ||
                                          lineText[nameStart] == '_' || lineText[nameStart] == '@'))
                    nameStart--;
                // The loop stops one before the first name character (possibly at -1), so step
                // forward onto it.
                nameStart++;
                // No identifier before the '(' means a grouping parenthesis such as "x + (", not a
                // call.
                if (nameStart > nameEnd) return null;

                return (lineText[nameStart..(nameEnd + 1)], paramIdx);
            }

            if (ch == ',' && depth == 0)
                paramIdx++;
        }

        return null;
    }

    /// <summary>
    /// Builds a bool array (length = cursor) where true means the character at that
    /// index is inside a string literal (or is a string delimiter/escape char).
    /// Per-line state: a string that doesn't close before the line ends leaves an
    /// open state, reported in <paramref name="openAtCursor"/>; callers scanning backwards never
    /// cross line boundaries.
    /// </summary>
    private static bool[] BuildStringMask(string lineText, int cursor, out bool openAtCursor)
    {
        // The mask covers only indexes 0 to cursor - 1, the same range FindCallContext scans.
        var mask = new bool[cursor];
        char strDelim = '\0';

        for (var i = 0; i < cursor; i++)
        {
            var ch = lineText[i];

            if (strDelim != '\0')
            {
                mask[i] = true;
                // An escape marks both the backslash and the following character as inside the
                // string and skips the pair, so an escaped delimiter does not close the literal. A
                // backslash just before the cursor is masked alone.
                if (ch == '\\' && i + 1 < cursor) { mask[i + 1] = true; i++; }
                else if (ch == strDelim) strDelim = '\0';
            }
            else if (ch == '"' || ch == '\'')
            {
                // Whichever quote opened the literal is the only one that closes it, so the other
                // quote kind inside it is ordinary text.
                strDelim = ch;
                mask[i] = true;
            }
        }

        openAtCursor = strDelim != '\0';
        return mask;
    }
}
