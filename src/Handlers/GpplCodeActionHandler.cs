using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;
using LspRange = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Handlers;

internal sealed class GpplCodeActionHandler : CodeActionHandlerBase
{
    private const string AmbiguousMainFileCode = "GPPL2013";

    private readonly GpplParseTreeCache _cache;
    private readonly GpplServerSettings _settings;
    private readonly IProFeatureProvider? _proFeatures;

    public GpplCodeActionHandler(GpplParseTreeCache cache, GpplServerSettings settings, IProFeatureProvider? proFeatures = null)
    {
        _cache = cache;
        _settings = settings;
        _proFeatures = proFeatures;
    }

    protected override CodeActionRegistrationOptions CreateRegistrationOptions(
        CodeActionCapability capability, ClientCapabilities clientCapabilities) =>
        new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            CodeActionKinds = new Container<CodeActionKind>(CodeActionKind.QuickFix),
            ResolveProvider = false,
        };

    /// <summary>
    /// No resolve provider is registered, so actions are already complete and resolve just echoes
    /// them back.
    /// </summary>
    public override Task<CodeAction?> Handle(CodeAction request, CancellationToken ct) =>
        Task.FromResult<CodeAction?>(request);

    public override async Task<CommandOrCodeActionContainer?> Handle(CodeActionParams request, CancellationToken ct)
    {
        var uri = request.TextDocument.Uri;
        var analysis = _cache.GetAnalysis(uri.ToString());
        // If the document was never analysed, no actions are offered at all.
        if (analysis is null)
            return null;

        var actions = new List<CommandOrCodeAction>();
        var eol = analysis.Snapshot.Eol;

        foreach (var diagnostic in request.Context.Diagnostics)
        {
            // Diagnostics without a code cannot be mapped to a fix. Diagnostics from other sources
            // are skipped the same way, since their codes match no case.
            if (!diagnostic.Code.HasValue)
                continue;

            var code = diagnostic.Code.Value.String;

            switch (code)
            {
                // Multi-file: the Pro provider supplies the '@init_inc' fix.
                case AmbiguousMainFileCode:
                    // With no provider, or one without multi-file support, this diagnostic gets no
                    // action at all.
                    if (!(_proFeatures?.CanHandleMultiFile ?? false))
                        continue;
                    // The null-forgiving operator holds because the guard above already rejected a
                    // null provider.
                    var incFix = await _proFeatures!.GetInitIncFixAsync(uri, diagnostic, ct).ConfigureAwait(false);
                    if (incFix is not null)
                        actions.Add(new CommandOrCodeAction(incFix));
                    continue;

                // endp/endif/endw: insert the expected closing keyword
                case GpplConstants.ParserCodes.MissingEndp:
                    var endpAction = BuildInsertKeywordAction(uri, diagnostic, "endp", analysis.Snapshot.Lines, eol);
                    if (endpAction is not null)
                        actions.Add(new CommandOrCodeAction(endpAction));
                    continue;
                case GpplConstants.ParserCodes.MissingEndif:
                    var endifAction = BuildInsertKeywordAction(uri, diagnostic, "endif", analysis.Snapshot.Lines, eol);
                    if (endifAction is not null)
                        actions.Add(new CommandOrCodeAction(endifAction));
                    continue;
                case GpplConstants.ParserCodes.MissingEndw:
                    var endwAction = BuildInsertKeywordAction(uri, diagnostic, "endw", analysis.Snapshot.Lines, eol);
                    if (endwAction is not null)
                        actions.Add(new CommandOrCodeAction(endwAction));
                    continue;

                // GPPL1001: missing closing quote for a string literal
                case GpplConstants.ParserCodes.UnterminatedString:
                    var stringCloseAction = BuildCloseStringAction(uri, diagnostic, analysis.Snapshot.Lines);
                    if (stringCloseAction is not null)
                        actions.Add(new CommandOrCodeAction(stringCloseAction));
                    continue;

                // GPPL1011: missing closing brace '}'
                case GpplConstants.ParserCodes.MissingClosingBrace:
                    var braceCloseAction = BuildCloseBraceAction(uri, diagnostic, analysis.Snapshot.Lines);
                    if (braceCloseAction is not null)
                        actions.Add(new CommandOrCodeAction(braceCloseAction));
                    continue;

                // GPPL2003/2002: duplicate param/local
                case GpplConstants.SemanticCodes.VariableAlreadyDeclaredInScope:
                case GpplConstants.SemanticCodes.GlobalVariableAlreadyDeclared:
                    var dupAction = BuildDeleteDeclarationAction(uri, diagnostic, analysis.Snapshot.Lines);
                    if (dupAction is not null)
                        actions.Add(new CommandOrCodeAction(dupAction));
                    continue;

                // GPPL2001: rename system var → _custom
                case GpplConstants.SemanticCodes.CannotRedeclareSystemVariable:
                    var sysvarAction = BuildRenameSystemVarAction(uri, diagnostic);
                    if (sysvarAction is not null)
                        actions.Add(new CommandOrCodeAction(sysvarAction));
                    continue;

                // GPPL2004: shadowing → _local
                case GpplConstants.SemanticCodes.LocalShadowsGlobal:
                    var shadowAction = BuildRenameShadowingVarAction(uri, diagnostic);
                    if (shadowAction is not null)
                        actions.Add(new CommandOrCodeAction(shadowAction));
                    continue;

                // GPPL2005: generate missing procedure (@init_post or @init_inc)
                case GpplConstants.SemanticCodes.MissingInitProcedure:
                    // Multi-file aware ordering: when the current file is included by
                    // other files, @init_inc is the most likely intent — promote it to
                    // first position and mark it as the preferred (lightbulb default).
                    // When the Pro provider cannot tell, keep the "@init_post first" ordering.
                    var preferIncFirst = _proFeatures?.CanHandleMultiFile ?? false;
                    // The inclusion query runs only when the provider reports multi-file support.
                    // Otherwise preferIncFirst stays false and @init_post keeps first place.
                    if (preferIncFirst)
                        preferIncFirst = await _proFeatures!.IsIncludedByOthersAsync(uri, ct).ConfigureAwait(false);

                    var incInit = BuildGenerateInitAction(uri, diagnostic, eol, "@init_inc", isPreferred: preferIncFirst);
                    var postInit = BuildGenerateInitAction(uri, diagnostic, eol, "@init_post", isPreferred: !preferIncFirst);

                    if (preferIncFirst)
                    {
                        if (incInit is not null)  actions.Add(new CommandOrCodeAction(incInit));
                        if (postInit is not null) actions.Add(new CommandOrCodeAction(postInit));
                    }
                    else
                    {
                        if (postInit is not null) actions.Add(new CommandOrCodeAction(postInit));
                        if (incInit  is not null) actions.Add(new CommandOrCodeAction(incInit));
                    }
                    continue;

                // GPPL2006: misplaced top-level procedure - move to @init_post or @init_inc
                case GpplConstants.SemanticCodes.GlobalOutsideInit:
                    var moveAction = BuildMoveToInitAction(uri, diagnostic, analysis);
                    if (moveAction is not null)
                        actions.Add(new CommandOrCodeAction(moveAction));
                    continue;

                // GPPL3001: switch gppl.encoding to one that can represent the character in the diagnostic data
                case GpplConstants.EncodingCodes.NonRepresentableCharacters:
                    var encodingAction = BuildSwitchEncodingAction(uri, diagnostic);
                    if (encodingAction is not null)
                        actions.Add(new CommandOrCodeAction(encodingAction));
                    continue;
            }
        }

        // Returning null rather than an empty container tells the client there are no actions.
        return actions.Count > 0
            ? new CommandOrCodeActionContainer(actions)
            : null;
    }

    // -------------------------------------------------------------------------
    // Action builders
    // -------------------------------------------------------------------------

    private static CodeAction? BuildDeleteDeclarationAction(DocumentUri uri, Diagnostic diagnostic, string[] lines)
    {
        var diagRange = diagnostic.Range;
        var fullLineRange = GetFullLineRange(lines, diagRange.Start.Line);
        if (fullLineRange is null) return null;

        var lineText = GetLineText(lines, diagRange.Start.Line);
        if (lineText is null) return null;

        // When the variable is part of a comma-separated list (e.g. "local #a,#b,#c;"),
        // remove just the identifier and its adjacent comma instead of the entire line.
        var (replaceRange, replaceText) = TryBuildIdentifierRemoveRange(lineText, diagRange) is {} identifierEdit
            ? identifierEdit
            : (fullLineRange, string.Empty);

        return new CodeAction
        {
            Title = "Remove duplicate declaration",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit { Range = replaceRange, NewText = replaceText }
                    }
                }
            },
            IsPreferred = true,
        };
    }

    private static CodeAction? BuildRenameSystemVarAction(DocumentUri uri, Diagnostic diagnostic)
    {
        var range = diagnostic.Range;

        var originalName = ExtractVarNameFromMessage(diagnostic.Message);
        if (originalName is null) return null;

        // The rename edits only the diagnostic range, so other uses of the original name are left
        // unchanged.
        var newName = originalName + "_custom";

        return new CodeAction
        {
            Title = $"Rename to '{newName}'",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit { Range = range, NewText = newName }
                    }
                }
            },
            IsPreferred = true,
        };
    }

    /// <summary>
    /// Returns the full line range (including trailing newline) for the 0-based line index,
    /// so deleting it also removes the newline and leaves no blank line.
    /// </summary>
    private static LspRange? GetFullLineRange(string[] lines, int zeroBasedLine)
    {
        if (zeroBasedLine < 0 || zeroBasedLine >= lines.Length) return null;
        var lineText = lines[zeroBasedLine];
        var start = new Position(zeroBasedLine, 0);
        // If not the last line, extend end to (line+1, 0) to consume the newline
        if (zeroBasedLine < lines.Length - 1)
            return new LspRange(start, new Position(zeroBasedLine + 1, 0));
        // Last line: end at end of text (no newline to consume)
        return new LspRange(start, new Position(zeroBasedLine, lineText.Length));
    }

    private static string? GetLineText(string[] lines, int zeroBasedLine)
    {
        if (zeroBasedLine < 0 || zeroBasedLine >= lines.Length) return null;
        return lines[zeroBasedLine];
    }

    /// <summary>
    /// When the line has multiple comma-separated identifiers, returns a range that
    /// covers the identifier and its adjacent comma (so the declaration is removed
    /// without leaving a dangling comma). Returns <c>null</c> when the line has no
    /// commas or the diagnostic range cannot be located.
    /// </summary>
    private static (LspRange range, string text)? TryBuildIdentifierRemoveRange(
        string lineText, LspRange diagnosticRange)
    {
        // A line with no comma has a single declaration, so the caller removes the whole line
        // instead.
        if (!lineText.Contains(','))
            return null;

        var start = diagnosticRange.Start.Character;
        var line = diagnosticRange.Start.Line;
        var end = diagnosticRange.End.Character;

        // Bounds check so a stale or out-of-range diagnostic cannot index past the line.
        if (start < 0 || start > lineText.Length || end < 0 || end > lineText.Length)
            return null;

        // A following comma is preferred: for "local #a, #b;" removing #a takes "#a, " and leaves
        // "local #b;". Only the last item falls back to the preceding comma.
        var nextCommaIdx = FindNextCommaIndex(lineText, end);
        if (nextCommaIdx >= 0)
        {
            int removeEnd = nextCommaIdx + 1;
            // Spaces after the comma are eaten too, so the next identifier slides into the removed
            // one's place without a leading gap.
            while (removeEnd < lineText.Length && lineText[removeEnd] == ' ')
                removeEnd++;
            return (new LspRange(line, start, line, removeEnd), string.Empty);
        }

        var prevCommaIdx = FindPrevCommaIndex(lineText, start);
        if (prevCommaIdx >= 0)
            return (new LspRange(line, prevCommaIdx, line, end), string.Empty);

        return null;
    }

    private static int FindNextCommaIndex(string line, int fromIndex)
    {
        // Only spaces may sit between the identifier and the comma; any other character means no
        // adjacent comma.
        for (var i = fromIndex; i < line.Length; i++)
        {
            if (line[i] == ',') return i;
            if (line[i] != ' ') break;
        }
        return -1;
    }

    private static int FindPrevCommaIndex(string line, int beforeIndex)
    {
        for (var i = beforeIndex - 1; i >= 0; i--)
        {
            if (line[i] == ',') return i;
            if (line[i] != ' ') break;
        }
        return -1;
    }

    /// <summary>
    /// Extracts the variable name from an error message like "Duplicate param declaration for '#x'."
    /// Takes the last single-quoted token.
    /// </summary>
    private static string? ExtractVarNameFromMessage(string message)
    {
        // With fewer than two quotes the message has no quoted name and null is returned. For
        // "Duplicate param declaration for '#x'." this yields "#x".
        var endQuote = message.LastIndexOf('\'');
        if (endQuote <= 0) return null;
        var startQuote = message.LastIndexOf('\'', endQuote - 1);
        if (startQuote < 0) return null;
        return message[(startQuote + 1)..endQuote];
    }

    /// <summary>Inserts a missing closing keyword (endp / endif / endw) at the diagnostic line.</summary>
    private static CodeAction? BuildInsertKeywordAction(
        DocumentUri uri, Diagnostic diagnostic, string keyword, string[] lines, string eol)
    {
        var zeroBasedLine = diagnostic.Range.Start.Line;

        Position insertPoint;
        string newText;

        // The diagnostic may point one line past the end when the file ends inside an open block,
        // or at the end of a last line that has text when the file has no final line break.
        // The keyword then goes after the last line, with the EOL placed before it.
        if (zeroBasedLine >= lines.Length
            || (zeroBasedLine == lines.Length - 1 && lines[zeroBasedLine].Length > 0
                && diagnostic.Range.Start.Character >= lines[zeroBasedLine].Length))
        {
            // Insertion point is past the last line - insert at end of last line
            var lastLine = lines.Length - 1;
            insertPoint = new Position(lastLine, lines[lastLine].Length);
            newText = eol + keyword;
        }
        else
        {
            // Inserting at column 0 with a trailing EOL puts the keyword on its own line and
            // pushes the diagnostic line down.
            insertPoint = new Position(zeroBasedLine, 0);
            newText = keyword + eol;
        }

        return new CodeAction
        {
            Title = $"Insert '{keyword}'",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit
                        {
                            Range = new LspRange(insertPoint, insertPoint),
                            NewText = newText
                        }
                    }
                }
            },
            IsPreferred = true,
        };
    }

    /// <summary>
    /// GPPL1001: missing closing quote for a string literal.
    /// Inserts a matching <c>'</c> / <c>"</c> at the end of the affected line.
    /// </summary>
    private static CodeAction? BuildCloseStringAction(
        DocumentUri uri, Diagnostic diagnostic, string[] lines)
    {
        var zeroBasedLine = diagnostic.Range.Start.Line;
        if (zeroBasedLine >= lines.Length)
            return null;

        var lineText = lines[zeroBasedLine];
        var insertPoint = new Position(zeroBasedLine, lineText.Length);
        var quoteChar = DetectStringQuoteChar(lineText);

        return new CodeAction
        {
            Title = "Close string literal",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit
                        {
                            Range = new LspRange(insertPoint, insertPoint),
                            NewText = quoteChar.ToString()
                        }
                    }
                }
            },
            IsPreferred = true,
        };
    }

    /// <summary>
    /// Picks the quote character used by the first string on the line
    /// (first <c>'</c> or <c>"</c> encountered before any <c>;</c>). Falls back to <c>'</c>.
    /// </summary>
    private static char DetectStringQuoteChar(string lineText)
    {
        for (var i = 0; i < lineText.Length; i++)
        {
            var ch = lineText[i];
            // A ';' stops the scan, so quotes inside a trailing comment do not choose the quote
            // character.
            if (ch == ';') break;
            if (ch == '\'' || ch == '"') return ch;
        }
        return '\'';
    }

    /// <summary>
    /// GPPL1011: missing closing brace '}'. Inserts <c>" }"</c> at the end of the
    /// diagnostic's start line.
    /// </summary>
    private static CodeAction? BuildCloseBraceAction(
        DocumentUri uri, Diagnostic diagnostic, string[] lines)
    {
        // Only the start line is used; the brace goes at the end of that line even if the
        // diagnostic spans several lines.
        var zeroBasedLine = diagnostic.Range.Start.Line;
        if (zeroBasedLine >= lines.Length)
            return null;

        var lineText = lines[zeroBasedLine];
        var insertPoint = new Position(zeroBasedLine, lineText.Length);

        return new CodeAction
        {
            Title = "Insert closing '}'",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit
                        {
                            Range = new LspRange(insertPoint, insertPoint),
                            NewText = " }"
                        }
                    }
                }
            },
            IsPreferred = true,
        };
    }

    /// <summary>Renames a shadowing variable by appending <c>_local</c> to its name.</summary>
    private static CodeAction? BuildRenameShadowingVarAction(DocumentUri uri, Diagnostic diagnostic)
    {
        var originalName = ExtractVarNameFromMessage(diagnostic.Message);
        if (originalName is null) return null;

        var newName = originalName + "_local";

        return new CodeAction
        {
            Title = $"Rename to '{newName}'",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[] { new TextEdit { Range = diagnostic.Range, NewText = newName } }
                }
            }
        };
    }

    /// <summary>Inserts a procedure stub before the diagnostic line using the document's EOL.</summary>
    private static CodeAction? BuildGenerateInitAction(
        DocumentUri uri, Diagnostic diagnostic, string eol, string procName, bool isPreferred)
    {
        var insertPoint = new Position(diagnostic.Range.Start.Line, 0);

        return new CodeAction
        {
            Title = $"Generate '{procName}' procedure",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit
                        {
                            Range = new LspRange(insertPoint, insertPoint),
                            NewText = $"{procName}{eol}endp{eol}{eol}"
                        }
                    }
                }
            },
            IsPreferred = isPreferred,
        };
    }

    /// <summary>
    /// Moves a misplaced top-level procedure call into the @init_post or @init_inc block.
    /// Targets @init_post if it exists; falls back to @init_inc.
    /// Skips the action when the destination block doesn't exist or when the call line contains a comma.
    /// </summary>
    private static CodeAction? BuildMoveToInitAction(
        DocumentUri uri, Diagnostic diagnostic, GpplDocumentAnalysis analysis)
    {
        if (analysis.SymbolTable is null)
            return null;

        // @init_post wins whenever both exist; @init_inc is tried only when no @init_post is
        // found.
        var destination = analysis.SymbolTable.GetProcedures()
            .FirstOrDefault(p => p.Name.Equals("@init_post", StringComparison.OrdinalIgnoreCase))
            ?? analysis.SymbolTable.GetProcedures()
                .FirstOrDefault(p => p.Name.Equals("@init_inc", StringComparison.OrdinalIgnoreCase));

        // A procedure with no EndRange has no endp to insert before, so it counts as absent.
        if (destination?.EndRange is null)
            return null; // block doesn't exist - no action

        // Re-derived from the match so the title uses the canonical spelling, whatever casing the
        // document used.
        var procName = destination.Name.Equals("@init_inc", StringComparison.OrdinalIgnoreCase)
            ? "@init_inc"
            : "@init_post";

        var callLine = diagnostic.Range.Start.Line;
        var lineText = GetLineText(analysis.Snapshot.Lines, callLine);
        if (lineText is null) return null;

        // Skip if the call line contains a comma - too complex to safely move
        if (lineText.Contains(','))
            return null;

        var fullLineRange = GetFullLineRange(analysis.Snapshot.Lines, callLine);
        if (fullLineRange is null) return null;

        var eol = analysis.Snapshot.Eol;

        // Insert before the 'endp' of @init_post/@init_inc (EndRange.Start).
        var insertPoint = new Position(destination.EndRange.Start.Line, 0);
        // TrimEnd('\r') drops a stray carriage return left by LF splitting of CRLF text, so the
        // moved line does not carry a doubled line ending.
        var trimmedLine = lineText.TrimStart().TrimEnd('\r');

        return new CodeAction
        {
            Title = $"Move to '{procName}'",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [uri] = new[]
                    {
                        new TextEdit
                        {
                            // Both edits are computed against the original text, so the insert
                            // position needs no adjustment for the deleted line. The destination
                            // endp is a different line from the call, so the two ranges do not
                            // overlap.
                            Range = fullLineRange,
                            NewText = string.Empty
                        },
                        new TextEdit
                        {
                            Range = new LspRange(insertPoint, insertPoint),
                            NewText = "  " + trimmedLine + eol
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Builds a CodeAction that switches the gppl.encoding setting to a code page able to
    /// represent the character code stored in the diagnostic's data, and only offers it when
    /// that character round-trips under the target encoding.
    /// </summary>
    private CodeAction? BuildSwitchEncodingAction(DocumentUri uri, Diagnostic diagnostic)
    {
        if (diagnostic.Data is null)
            return null;

        int charCode;
        // Data is client-echoed JSON; anything that does not convert to an int drops the fix
        // instead of failing the whole request.
        try { charCode = diagnostic.Data.Value<int>(); }
        catch { return null; }

        // 0x0400-0x04FF is the Cyrillic block, covered by Windows-1251.
        // Everything else switches to Windows-1252.
        var targetSetting = (charCode >= 0x0400 && charCode <= 0x04FF) ? "windows1251" : "windows1252";
        // The range test must stay identical to the one for targetSetting, or the label and the
        // setting sent to the client would disagree.
        string targetLabel = (charCode >= 0x0400 && charCode <= 0x04FF) ? "Windows-1251" : "Windows-1252";

        // No-op when the setting already matches.
        if (string.Equals(_settings.EncodingName, targetSetting, StringComparison.OrdinalIgnoreCase))
            return null;

        // Only offer the fix when the character round-trips under the target encoding.
        var testEncoding = GpplEncodingValidator.ResolveEncoding(targetSetting);
        if (testEncoding is null)
            return null;

        // The cast keeps only the low 16 bits, so a character code above 0xFFFF is tested as a
        // different character.
        var ch = (char)charCode;
        // Round-trip check: a character outside the code page comes back as a replacement
        // character, so the fix is withheld rather than offered for an encoding that still cannot
        // hold it.
        var testBytes = testEncoding.GetBytes(new[] { ch });
        var testRoundTrip = testEncoding.GetString(testBytes);
        if (testRoundTrip.Length != 1 || testRoundTrip[0] != ch)
            return null;

        return new CodeAction
        {
            Title = $"Switch gppl.encoding to {targetLabel}",
            Kind = CodeActionKind.QuickFix,
            Diagnostics = new Container<Diagnostic>(diagnostic),
            Command = new Command
            {
                Title = $"Switch gppl.encoding to {targetLabel}",
                Name = "ixrarix-gppl.setEncoding",
                Arguments = new JArray(targetSetting)
            }
        };
    }
}
