using Antlr4.Runtime;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Collects parser and lexer syntax errors as humanized diagnostics.
/// Parser diagnostics on lines within LexerCascadeWindow of a lexer error
/// are treated as cascades of the lexer's failure and are suppressed.
/// Parser diagnostics on '@' tokens are suppressed within the wider
/// AtCascadeWindow of a lexer error.
/// </summary>
internal sealed class GpplErrorListener : IAntlrErrorListener<IToken>, IAntlrErrorListener<int>
{
    private readonly L10n _l10n;

    private const int LexerCascadeWindow = 2;
    private const int AtCascadeWindow = 100;

    public List<Diagnostic> Diagnostics { get; } = [];
    private readonly HashSet<int> _lexerErrorLines = [];

    public GpplErrorListener(L10n l10n) => _l10n = l10n;

    // ── Parser errors ──────────────────────────────────────────────────────
    public void SyntaxError(
        TextWriter output, IRecognizer recognizer,
        IToken? offendingSymbol, int line, int charPositionInLine,
        string msg, RecognitionException? e)
    {
        // When a lexer error has already been reported on the same line or one
        // within LexerCascadeWindow, skip this parser diagnostic. The parser is
        // cascading from the lexer's mismatched token.
        if (_lexerErrorLines.Count > 0)
        {
            // With a lexer error on line 10, parser errors on lines 8 to 12 are dropped. Only
            // lexer errors already recorded when this callback runs can suppress it.
            if (IsNearLexerError(line, LexerCascadeWindow)) return;
            // '@' tokens following a lexer error are cascades over a much wider range.
            if (offendingSymbol is not null && offendingSymbol.Text.StartsWith("@") && IsNearLexerError(line, AtCascadeWindow))
                return;
        }
        // Highlight width is the offending token's character span, so a token with StartIndex 10
        // and StopIndex 14 at column 4 gives end 9. When there is no token, a single character is
        // marked.
        int end = charPositionInLine
                + (offendingSymbol != null
                    ? offendingSymbol.StopIndex - offendingSymbol.StartIndex + 1
                    : 1);

        // Capture the parser's rule-invocation stack before humanization. The
        // humanization uses it to tell a missing close-brace from a missing
        // close-paren.
        System.Collections.Generic.IList<string>? ruleStack = null;
        if (recognizer is Antlr4.Runtime.Parser parser)
        {
            // The stack is taken while the parser is still inside the failing rule. Callers only
            // test it for membership, so its order does not matter.
            ruleStack = parser.GetRuleInvocationStack().ToList();
        }

        var msgHumanized = HumanizeParserError(msg, ruleStack);
        string code = ResolveParserCode(msgHumanized);
        AddDiagnostic(line, charPositionInLine, end, msgHumanized, code);
    }

    // ── Lexer errors ───────────────────────────────────────────────────────
    public void SyntaxError(
        TextWriter output, IRecognizer recognizer,
        int offendingSymbol, int line, int charPositionInLine,
        string msg, RecognitionException? e)
    {
        // The line is recorded before the diagnostic is built so later parser errors nearby see
        // it. Duplicate lines collapse in the set.
        _lexerErrorLines.Add(line);
        var humanized = HumanizeLexerError(msg);
        // The code is chosen from the humanized message in the current locale. Any other message,
        // including raw text when the regex fails, gets GPPL1002.
        string code = humanized == _l10n.Get("parser.unterminated_string")
            ? GpplConstants.ParserCodes.UnterminatedString
            : GpplConstants.ParserCodes.UnexpectedCharacter;
        AddDiagnostic(line, charPositionInLine, charPositionInLine + 1, humanized, code);
    }

    // ── Cascade suppression helper ─────────────────────────────────────────
    private bool IsNearLexerError(int line, int window)
    {
        foreach (int lexLine in _lexerErrorLines)
            if (Math.Abs(line - lexLine) <= window) return true;
        return false;
    }

    /// <summary>
    /// Detect whether the offending token is a line terminator or the synthetic EOF.
    /// Used by HumanizeFromContext to report a missing closing bracket when the
    /// error is reached at end-of-line.
    /// </summary>
    private static bool IsEndOfLineOrEof(string rawToken, string cleanToken)
    {
        // Both the escaped forms ("\\n") and the literal characters are accepted, because ANTLR
        // message text shows newlines in escaped form.
        return cleanToken == "end of line"
            || cleanToken == "<EOF>"
            || rawToken == "\\n" || rawToken == "\n"
            || rawToken == "\\r\\n" || rawToken == "\r\n";
    }

    /// <summary>
    /// ANTLR reports 1-based lines while LSP ranges are 0-based, so the line is shifted by one.
    /// Columns are 0-based in both and pass through unchanged.
    /// </summary>
    private void AddDiagnostic(int line, int startChar, int endChar, string msg, string code = GpplConstants.ParserCodes.UnexpectedToken) =>
        Diagnostics.Add(new Diagnostic
        {
            Range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(
                line - 1, startChar, line - 1, endChar),
            Severity = DiagnosticSeverity.Error,
            Source = GpplConstants.ParserDiagnosticSource,
            Code = code,
            Message = msg
        });

    // ── Humanization ───────────────────────────────────────────────────────
    private string HumanizeLexerError(string msg)
    {
        // The captured text is the characters the lexer could not match. A leading quote means a
        // string literal was opened and never closed.
        var m = RxTokenRecognition.Match(msg);
        if (!m.Success) return msg;
        var tok = m.Groups[1].Value;
        if (tok.StartsWith("'") || tok.StartsWith("\""))
            return _l10n.Get("parser.unterminated_string");
        return _l10n.Get("parser.unexpected_char", tok);
    }

    private string HumanizeParserError(string msg, System.Collections.Generic.IList<string>? ruleStack)
    {
        // no viable alternative: use the rule-invocation stack to pick the bracket
        // family when it gives a signal, otherwise inspect the input text.
        var m = RxNoViable.Match(msg);
        if (m.Success)
        {
            // A hint from the rule stack takes precedence over the text-based guess in
            // HumanizeNoViable.
            var hint = HintFromRuleStack(ruleStack);
            if (hint != null) return hint;
            return HumanizeNoViable(m.Groups[1].Value);
        }

        m = RxMissing.Match(msg);
        if (m.Success) return HumanizeMissing(m.Groups[1].Value, m.Groups[2].Value);

        m = RxExtraneous.Match(msg);
        if (m.Success)
        {
            var badToken = m.Groups[1].Value;
            var ctxHint = HumanizeFromContext(badToken, ruleStack);
            if (ctxHint != null) return ctxHint;
            return _l10n.Get("parser.unexpected_token", CleanToken(badToken));
        }

        m = RxMismatched.Match(msg);
        if (m.Success)
        {
            var found = m.Groups[1].Value;
            var expecting = m.Groups[2].Value;
            var ctxHint = HumanizeFromContext(found, ruleStack);
            if (ctxHint != null) return ctxHint;
            return HumanizeMismatched(found, expecting);
        }

        return msg;   // fallback: pass through raw
    }

    /// <summary>
    /// Map the parser's rule-invocation stack at the time of the error to a hint
    /// message. Returns null when the stack gives no useful signal, in which case
    /// the caller falls through to the input-text heuristic.
    ///
    /// Rules with open brace context produce "missing }" hints. Rules with open
    /// paren context produce "missing )" hints. Brace is checked before paren.
    /// </summary>
    private string? HintFromRuleStack(System.Collections.Generic.IList<string>? ruleStack)
    {
        if (ruleStack == null || ruleStack.Count == 0) return null;

        // Brace family first - body-block rules dominate.
        if (ruleStack.Contains("codeGeneration")
            || ruleStack.Contains("codeGenerationMember")
            || ruleStack.Contains("unconditionalCodeGenerationMember")
            || ruleStack.Contains("conditionalCodeGenerationMember")
            || ruleStack.Contains("unformattedOutput")
            || ruleStack.Contains("formattedOutput"))
        {
            return _l10n.Get("parser.missing_close_brace");
        }

        // Then paren family - argument lists.
        if (ruleStack.Contains("procedureArgumentsDeclaration")
            || ruleStack.Contains("procedureArguments")
            || ruleStack.Contains("leftParenthesis"))
        {
            return _l10n.Get("parser.missing_close_paren");
        }

        return null;
    }

    /// <summary>Derive a hint from the offending token and the rule-invocation stack.</summary>
    private string? HumanizeFromContext(string token, System.Collections.Generic.IList<string>? ruleStack)
    {
        // Only meaningful when the recognizer was in a parser rule.
        if (ruleStack == null || ruleStack.Count == 0) return null;

        var clean = CleanToken(token);

        // Boolean: which body-rule types are on the stack
        bool inProcedureDef = ruleStack.Contains("procedureDefinition");
        // These flags only record rule membership on the stack, not how deeply the rules are
        // nested.
        bool inIfBlock = ruleStack.Contains("conditionalStatement");
        bool inWhileBlock = ruleStack.Contains("whileStatement");
        bool inProcedureArgs = ruleStack.Contains("procedureArgumentsDeclaration")
                               || ruleStack.Contains("procedureArguments")
                               || ruleStack.Contains("leftParenthesis");
        bool inCodeGenBlock = ruleStack.Contains("codeGeneration")
                              || ruleStack.Contains("codeGenerationMember")
                              || ruleStack.Contains("unconditionalCodeGenerationMember")
                              || ruleStack.Contains("conditionalCodeGenerationMember")
                              || ruleStack.Contains("unformattedOutput")
                              || ruleStack.Contains("formattedOutput");

        // ═══ newline-before-close-bracket → "missing closing X" ═══
        if (inProcedureArgs && IsEndOfLineOrEof(token, clean))
        {
            return _l10n.Get("parser.missing_close_paren");
        }
        if (inCodeGenBlock && IsEndOfLineOrEof(token, clean))
        {
            return _l10n.Get("parser.missing_close_brace");
        }

        // ═══ new top-level keyword inside a procedure → "missing block terminator" ═══
        if (clean.StartsWith('@') && inProcedureDef)
            return _l10n.Get("parser.missing_endp_prev");

        // ═══ missing-terminator before top-level keywords ═══
        if (clean.Equals("endp", StringComparison.OrdinalIgnoreCase))
        {
            if (inIfBlock) return _l10n.Get("parser.missing_endif_before_endp");
            if (inWhileBlock) return _l10n.Get("parser.missing_endw_before_endp");
        }

        // ═══ premature/orphaned terminators ═══
        if (clean.Equals("endif", StringComparison.OrdinalIgnoreCase) && !inIfBlock)
            return _l10n.Get("parser.unexpected_endif");
        // A terminator with no matching block open on the stack is reported as orphaned. One whose
        // block is open yields no hint here and falls through to the generic messages.
        if (clean.Equals("endw", StringComparison.OrdinalIgnoreCase) && !inWhileBlock)
            return _l10n.Get("parser.unexpected_endw");

        // ═══ EOF inside block ═══
        if (clean == "<EOF>")
        {
            if (inIfBlock) return _l10n.Get("parser.missing_endif");
            if (inWhileBlock) return _l10n.Get("parser.missing_endw");
            if (inProcedureDef) return _l10n.Get("parser.missing_endp");
        }

        return null;
    }

    private string HumanizeNoViable(string input)
    {
        // This is a plain presence test with no counting. "f(a, (b)" contains ')' and so does not
        // produce the paren hint.
        if (input.Contains('(') && !input.Contains(')'))
            return _l10n.Get("parser.missing_close_paren");
        if (input.Contains('{') && !input.Contains('}'))
            return _l10n.Get("parser.missing_close_brace");

        // Escaped and literal CRLF are removed so the quoted snippet stays on one line.
        var trimmed = input.Replace("\\r\\n", "").Replace("\r\n", "").Trim();
        // Input longer than 30 characters is cut. A 45-character input shows its first 30
        // characters followed by "...".
        if (trimmed.Length > 30) trimmed = trimmed[..30] + "...";
        return _l10n.Get("parser.unexpected_syntax", trimmed);
    }

    private string HumanizeMissing(string expected, string found)
    {
        var cleanFound = CleanToken(found);

        // An expected set arrives in the form "{'a', 'b'}", while a single token arrives bare. The
        // set form goes through HumanizeExpecting.
        if (expected.StartsWith('{'))
        {
            var expectedHumanized = HumanizeExpecting(expected);
            return cleanFound == "<EOF>"
                ? _l10n.Get("parser.unexpected_eof_expected", expectedHumanized)
                : _l10n.Get("parser.expected_before", expectedHumanized, cleanFound);
        }

        var cleanExpected = CleanToken(expected);

        // The comparison is case-insensitive, so "ENDP" and "endp" take the same branch.
        return cleanExpected.ToLowerInvariant() switch
        {
            "endp" => cleanFound == "<EOF>"
                ? _l10n.Get("parser.missing_endp_eof")
                : _l10n.Get("parser.missing_endp_before", cleanFound),
            "endif" => cleanFound == "<EOF>"
                ? _l10n.Get("parser.missing_endif_eof")
                : _l10n.Get("parser.missing_endif_before", cleanFound),
            "endw" => cleanFound == "<EOF>"
                ? _l10n.Get("parser.missing_endw_eof")
                : _l10n.Get("parser.missing_endw_before", cleanFound),
            ")" => _l10n.Get("parser.missing_close_paren"),
            "}" => _l10n.Get("parser.missing_close_brace"),
            _ => _l10n.Get("parser.expected_token_before", cleanExpected, cleanFound)
        };
    }

    private string HumanizeMismatched(string found, string expecting)
    {
        var cleanFound = CleanToken(found);
        var expectingHumanized = HumanizeExpecting(expecting);
        return cleanFound == "<EOF>"
            ? _l10n.Get("parser.unexpected_eof_expected", expectingHumanized)
            : _l10n.Get("parser.unexpected_found_expected", cleanFound, expectingHumanized);
    }

    private string HumanizeExpecting(string expecting)
    {
        // "{'integer', 'numeric'}" becomes the items integer and numeric, and since every item is
        // a type keyword the type_keyword message is returned.
        var stripped = expecting.Trim('{', '}', ' ');
        var tokens = stripped.Split(',', StringSplitOptions.TrimEntries);

        var typeKeywords = new HashSet<string> { "integer", "numeric", "logical", "string" };
        var cleaned = tokens.Select(t => t.Trim('\'')).ToArray();

        if (cleaned.All(t => typeKeywords.Contains(t.ToLowerInvariant())))
            return _l10n.Get("parser.type_keyword");

        // More than three alternatives collapse to the generic valid-expression message rather
        // than a long "or" list. Three items still print as "'a' or 'b' or 'c'".
        if (tokens.Length > 3)
            return _l10n.Get("parser.valid_expression");

        var items = cleaned.Select(t => $"'{CleanToken(t)}'").ToArray();
        return string.Join(" or ", items);
    }

    /// <summary>
    /// Checks run in a fixed order, and the first match wins. "missing endif before endp" contains
    /// both words and resolves to GPPL1021, because endif is tested before endp. These matches rely
    /// on English phrases in the humanized text.
    /// </summary>
    private static string ResolveParserCode(string humanized)
    {
        if (humanized.Contains("closing parenthesis") || humanized.Contains("')'")) return GpplConstants.ParserCodes.MissingClosingParenthesis;
        if (humanized.Contains("closing brace") || humanized.Contains("'}'")) return GpplConstants.ParserCodes.MissingClosingBrace;
        if (humanized.Contains("endif")) return GpplConstants.ParserCodes.MissingEndif;
        if (humanized.Contains("endw")) return GpplConstants.ParserCodes.MissingEndw;
        if (humanized.Contains("endp")) return GpplConstants.ParserCodes.MissingEndp;
        return GpplConstants.ParserCodes.UnexpectedToken;
    }

    /// <summary>
    /// Symbolic token names are mapped to readable text. Anything else has its surrounding single
    /// quotes trimmed, so "'endp'" becomes endp.
    /// </summary>
    private static string CleanToken(string token) => token switch
    {
        "<EOF>" => "<EOF>",
        "NewLine" => "end of line",
        "AssignmentOperator" => "'='",
        "LeftParenthesis" => "'('",
        "RightParenthesis" => "')'",
        "LeftCurlyBracket" => "'{'",
        "RightCurlyBracket" => "'}'",
        _ => token.Trim('\'')
    };

    // ── Compiled regexes ───────────────────────────────────────────────────
    private static readonly System.Text.RegularExpressions.Regex RxNoViable =
        new(@"^no viable alternative at input '(.*)'$",
            System.Text.RegularExpressions.RegexOptions.Singleline |
            System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// The quotes are optional and the captures lazy, so both "missing ')' at 'x'" and "missing
    /// {'a', 'b'} at x" match.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex RxMissing =
        new(@"^missing '?(.+?)'? at '?(.+?)'?$",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    private static readonly System.Text.RegularExpressions.Regex RxExtraneous =
        new(@"^extraneous input '(.+?)' expecting .+$",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    private static readonly System.Text.RegularExpressions.Regex RxMismatched =
        new(@"^mismatched input '(.+?)' expecting (.+)$",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// The greedy capture keeps quote characters that are part of the unrecognized text itself.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex RxTokenRecognition =
        new(@"^token recognition error at: '(.+)'$",
            System.Text.RegularExpressions.RegexOptions.Compiled);
}
