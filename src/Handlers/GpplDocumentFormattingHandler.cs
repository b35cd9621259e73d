/*
 * Reformats a whole GPPL document by walking its cached parse tree with the nested CstFormatter.
 * The formatter re-emits each terminal token, choosing spacing from the token's type and the type
 * of the previous token, and indenting by procedure, if and while nesting. Each token's source
 * line number is used to reproduce blank lines, and end-of-line contexts carry comments and line
 * breaks through. When the snapshot has parse diagnostics, the output is merged line by line with
 * the original so that only whitespace-only changes are kept. A result that differs from the
 * source is returned as one edit replacing the entire document.
 */
using System.Text;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Handles textDocument/formatting requests by walking the parse tree (concrete syntax
/// tree) and re-emitting each terminal with normalized whitespace and indentation.
/// Comments and line structure are preserved. In documents with syntax errors, lines
/// whose tokens were changed by the formatter are kept as they were.
/// </summary>
internal sealed class GpplDocumentFormattingHandler : DocumentFormattingHandlerBase
{
    private readonly ILogger<GpplDocumentFormattingHandler> _logger;
    private readonly GpplParseTreeCache _cache;
    /// <summary>
    /// Each nesting level adds one copy of this unit, so level 2 indents by four spaces.
    /// </summary>
    private const string IndentUnit = "  ";

    public GpplDocumentFormattingHandler(
        ILogger<GpplDocumentFormattingHandler> logger,
        GpplParseTreeCache cache
    )
    {
        _logger = logger;
        _cache = cache;
    }

    protected override DocumentFormattingRegistrationOptions CreateRegistrationOptions(
        DocumentFormattingCapability capability,
        ClientCapabilities clientCapabilities
    ) => new() { DocumentSelector = GpplConstants.DocumentSelector };

    public override Task<TextEditContainer?> Handle(
        DocumentFormattingParams request,
        CancellationToken ct
    )
    {
        ct.ThrowIfCancellationRequested();

        var uri = request.TextDocument.Uri;
        _logger.LogDebug("Formatting {Uri}", uri);

        var analysis = _cache.GetAnalysis(uri.ToString());
        // Without a parse tree there is nothing to walk, so null is returned and no edits are
        // made.
        if (analysis?.Snapshot.Tree is null)
            return Task.FromResult<TextEditContainer?>(null);

        var text = analysis.Snapshot.Text;
        var eol = analysis.Snapshot.Eol;
        // The capacity estimate is the text length plus a quarter, for example 1000 for an
        // 800-character document. This leaves room for added spaces and indentation.
        var sb = new CstFormatter(text.Length + text.Length / 4, eol);
        var formatted = sb.Format(analysis.Snapshot.Tree, ct);

        // Selective mode: when the document has parse errors, lines whose tokens the
        // formatter changed are kept as-is, everything else gets canonical formatting.
        if (analysis.Snapshot.ParseDiagnostics.Count > 0)
        {
            // The merge needs the original lines, so it runs after the full canonical output has
            // been built.
            formatted = MergeFormattedWithErrors(
                analysis.Snapshot.Lines,
                formatted,
                analysis.Snapshot.ParseDiagnostics,
                eol
            );

            // If merge returned null, line counts don't match — skip formatting.
            if (formatted is null)
                return Task.FromResult<TextEditContainer?>(new TextEditContainer());
        }

        // Identical output returns an empty container, so the client applies no edit and the
        // document is not marked as changed.
        if (formatted == text)
            return Task.FromResult<TextEditContainer?>(new TextEditContainer());

        var lines = analysis.Snapshot.Lines;
        var lastLine = lines.Length - 1;
        // The edit range runs from the start of the document to the end of its last line. For
        // example, three lines ending in "end" give Range(0, 0, 2, 3), which covers the whole
        // text.
        var lastChar = lines[lastLine].Length;
        var edit = new TextEdit { Range = new Range(0, 0, lastLine, lastChar), NewText = formatted };

        return Task.FromResult<TextEditContainer?>(new TextEditContainer(edit));
    }

    // ==================================================================== //
    // Error-aware merge
    // ==================================================================== //

    /// <summary>
    /// Merges formatted output with original content for lines whose tokens changed.
    /// Returns null when the formatted line count doesn't match the original (formatting
    /// is skipped entirely in that case).
    /// </summary>
    private static string? MergeFormattedWithErrors(
        string[] origLines,
        string formatted,
        IReadOnlyList<Diagnostic> diagnostics,
        string eol
    )
    {
        // Splitting only on '\n' leaves any '\r' of a CRLF line attached. The comparison below
        // treats that '\r' as whitespace, and the append step trims it. The line counts must match
        // exactly for the lines to be paired by index.
        var fmtLines = formatted.Split('\n');
        if (origLines.Length != fmtLines.Length)
            return null;

        var sb = new StringBuilder(formatted.Length);

        for (var i = 0; i < origLines.Length; i++)
        {
            string lineText;

            // Each original line is paired with the formatted line at the same index. If any
            // non-whitespace character differs, the original line is kept.
            if (!SpanEqualsIgnoreWhitespace(origLines[i], fmtLines[i]))
            {
                // Tokens on the line differ from the original — keep original.
                lineText = origLines[i];
            }
            else
            {
                // Only whitespace differs — use formatted version.
                lineText = fmtLines[i];
            }

            // Line endings are added only between lines. If the formatted text ended with a line
            // ending, its last split element is the empty string after it, so that final ending is
            // still kept.
            sb.Append(lineText.TrimEnd('\r'));
            if (i < origLines.Length - 1)
                sb.Append(eol);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Compares two character sequences ignoring whitespace — used to detect whether
    /// CstFormatter changed more than the whitespace of an original line.
    /// </summary>
    private static bool SpanEqualsIgnoreWhitespace(ReadOnlySpan<char> a, ReadOnlySpan<char> b)
    {
        // This is a two-pointer walk that skips whitespace on both sides before comparing each
        // character. For example, "a = b" matches "a=b", but "a=b" does not match "a=c".
        var ia = 0;
        var ib = 0;
        while (ia < a.Length && ib < b.Length)
        {
            // Skip whitespace in both
            while (ia < a.Length && char.IsWhiteSpace(a[ia]))
                ia++;
            while (ib < b.Length && char.IsWhiteSpace(b[ib]))
                ib++;

            // When either side runs out, the loop stops. The trailing checks below then require
            // both sides to be fully used. For example, "ab" against "a" stops with ia at 1 of 2,
            // so the result is false.
            if (ia >= a.Length || ib >= b.Length)
                break;
            if (a[ia] != b[ib])
                return false;

            ia++;
            ib++;
        }

        // Skip trailing whitespace in both
        while (ia < a.Length && char.IsWhiteSpace(a[ia]))
            ia++;
        while (ib < b.Length && char.IsWhiteSpace(b[ib]))
            ib++;

        return ia == a.Length && ib == b.Length;
    }

    // ================================================================ //
    // CstFormatter — inner class
    // ================================================================ //

    /// <summary>
    /// Walks the parse tree and emits formatted text with proper indentation.
    /// </summary>
    private sealed class CstFormatter
    {
        /// <summary>
        /// Token types of the generated parser, grouped by how the formatter spaces them.
        /// </summary>
        private static readonly HashSet<int> SpacedOperators =
        [
            GPPLParser.AssignmentOperator,
            GPPLParser.Equal,
            GPPLParser.NotEqual,
            GPPLParser.Less,
            GPPLParser.LessOrEqual,
            GPPLParser.Greater,
            GPPLParser.GreaterOrEqual,
            GPPLParser.Eq,
            GPPLParser.Ne,
            GPPLParser.Lt,
            GPPLParser.Le,
            GPPLParser.Gt,
            GPPLParser.Ge,
            GPPLParser.Plus,
            GPPLParser.Minus,
            GPPLParser.Divide,
            GPPLParser.Multiply,
        ];

        /// <summary>
        /// Tokens in this set attach to the token before them. Ampersand is also in NoSpaceAfter,
        /// so it joins its neighbours on both sides.
        /// </summary>
        private static readonly HashSet<int> NoSpaceBefore =
        [
            GPPLParser.RightParenthesis,
            GPPLParser.RightBracket,
            GPPLParser.Percent,
            GPPLParser.Comma,
            GPPLParser.Colon,
            GPPLParser.Ampersand,
        ];

        /// <summary>
        /// A token in this set makes the following token attach to it, as in "(x" or "[i".
        /// </summary>
        private static readonly HashSet<int> NoSpaceAfter =
        [
            GPPLParser.LeftParenthesis,
            GPPLParser.LeftBracket,
            GPPLParser.Question,
            GPPLParser.Ampersand,
        ];

        private readonly StringBuilder _sb;
        private readonly string _eol;
        /// <summary>
        /// The token is stored in a field so that the recursive visit methods can check
        /// cancellation without passing it along.
        /// </summary>
        private CancellationToken _ct;
        /// <summary>
        /// When true, the next emitted token writes indentation instead of an inter-token space.
        /// </summary>
        private bool _atLineStart = true;
        private int _indent;
        /// <summary>
        /// Set to true at the start of each line. A leading + or - is then read as a sign.
        /// </summary>
        private bool _lastWasOperatorOrOpen;
        /// <summary>
        /// This records whether the last emitted + or - was a sign, so the operand after it stays
        /// attached.
        /// </summary>
        private bool _lastWasUnary;
        /// <summary>
        /// The value -1 means nothing has been emitted on the current line. It is reset after every
        /// end-of-line and every reproduced blank line.
        /// </summary>
        private int _lastTokenType = -1;
        /// <summary>
        /// This is the builder length at the start of the current output line. Subtracting it from
        /// the builder length gives the output column used to align trailing comments.
        /// </summary>
        private int _lineStartLength;
        /// <summary>
        /// This is the zero-based output line, compared with ANTLR's one-based token line to decide
        /// how many line endings to insert.
        /// </summary>
        private int _currentLine;
        private int _emitCount;

        public CstFormatter(int capacity, string eol)
        {
            _sb = new StringBuilder(capacity);
            _eol = eol;
        }

        /// <summary>Result string with trailing whitespace replaced by a single line ending.</summary>
        public string Format(GPPLParser.PostContext tree, CancellationToken ct)
        {
            _ct = ct;
            _lastWasOperatorOrOpen = true;
            VisitPost(tree);
            // TrimEnd removes all trailing whitespace, including trailing blank lines. Exactly one
            // line ending is then added back, and empty output stays empty.
            string result = _sb.ToString().TrimEnd();
            return result.Length > 0 ? result + _eol : result;
        }

        // ---------------------------------------------------------------- //
        // Post dispatch
        // ---------------------------------------------------------------- //

        private void VisitPost(GPPLParser.PostContext ctx)
        {
            // Only procedure definitions, includes and end-of-line contexts are written out; any
            // other child of the post context produces no output.
            for (int i = 0; i < ctx.ChildCount; i++)
            {
                var child = ctx.GetChild(i);
                switch (child)
                {
                    case GPPLParser.ProcedureDefinitionContext pd:
                        VisitProcedure(pd);
                        break;
                    case GPPLParser.IncludingContext inc:
                        VisitChildren(inc);
                        break;
                    case GPPLParser.EndOfLineContext eol:
                        VisitEndOfLine(eol);
                        break;
                }
            }
        }

        private void VisitProcedure(GPPLParser.ProcedureDefinitionContext ctx)
        {
            // The procedure header and end line are always at indent 0 and the body at 1, whatever
            // indent was in effect before.
            _indent = 0;
            var decl = ctx.procedureDeclaration();
            if (decl is not null)
                VisitChildren(decl);

            _indent = 1;
            var expressions = ctx.expression();
            foreach (var expr in expressions)
                VisitExpression(expr);

            _indent = 0;
            var endDecl = ctx.endProcedureDeclaration();
            if (endDecl is not null)
                VisitChildren(endDecl);
        }

        // ---------------------------------------------------------------- //
        // Expression dispatch
        // ---------------------------------------------------------------- //

        private void VisitExpression(GPPLParser.ExpressionContext ctx)
        {
            // Conditionals and whiles manage their own body indentation. Every other expression is
            // emitted token by token at the current indent.
            var cond = ctx.conditionalStatement();
            if (cond is not null)
            {
                VisitConditional(cond);
                return;
            }

            var wh = ctx.whileStatement();
            if (wh is not null)
            {
                VisitWhile(wh);
                return;
            }

            VisitChildren(ctx);
        }

        // ---------------------------------------------------------------- //
        // Structured statements — indentation wrapping
        // ---------------------------------------------------------------- //

        private void VisitConditional(GPPLParser.ConditionalStatementContext ctx)
        {
            // The opening indent is saved so that nested blocks restore it exactly, however deep
            // they go.
            var openIndent = _indent;

            var ifStmt = ctx.ifStatement();
            if (ifStmt is not null)
                VisitChildren(ifStmt);

            // Body: expressions at +1; elseif, else and endif at the opening indent.
            _indent = openIndent + 1;

            // Visit the remaining children in source order, skipping the ifStatement
            // already emitted above.
            for (int i = 0; i < ctx.ChildCount; i++)
            {
                var child = ctx.GetChild(i);
                // The ifStatement was already visited, and the reference comparison keeps it from
                // being emitted twice.
                if (child == ifStmt)
                    continue;
                if (child is GPPLParser.ElseIfStatementContext ei)
                {
                    // Each branch keyword goes back to the opening indent. The next branch's body
                    // then returns to one level deeper.
                    _indent = openIndent;
                    VisitChildren(ei);
                    _indent = openIndent + 1;
                }
                else if (child is GPPLParser.ElseStatementContext els)
                {
                    _indent = openIndent;
                    VisitChildren(els);
                    _indent = openIndent + 1;
                }
                else if (child is GPPLParser.EndifStatementContext eit)
                {
                    _indent = openIndent;
                    VisitChildren(eit);
                }
                else if (child is GPPLParser.ExpressionContext e)
                {
                    VisitExpression(e);
                }
            }

            // Restoring the indent here keeps the expressions after the endif at the enclosing
            // level.
            _indent = openIndent;
        }

        private void VisitWhile(GPPLParser.WhileStatementContext ctx)
        {
            var openIndent = _indent;

            // while statement at current indent
            var whileStmt = ctx.whileStmt();
            if (whileStmt is not null)
                VisitChildren(whileStmt);

            // Body at +1.
            _indent = openIndent + 1;
            // Nested conditionals and whiles inside the body build on the +1 indent set above.
            foreach (var expr in ctx.expression())
                VisitExpression(expr);
            _indent = openIndent;

            // endWhile at current indent
            var endWile = ctx.endWile();
            if (endWile is not null)
                VisitChildren(endWile);

            _indent = openIndent;
        }

        // ---------------------------------------------------------------- //
        // Token emission
        // ---------------------------------------------------------------- //

        private void VisitChildren(IParseTree node)
        {
            for (int i = 0; i < node.ChildCount; i++)
            {
                var child = node.GetChild(i);
                switch (child)
                {
                    // Terminals are written directly. Structured statements are routed to the
                    // methods that handle indentation, and any other rule context is searched
                    // recursively so that its terminals are still emitted.
                    case ITerminalNode terminal:
                        EmitToken(terminal);
                        break;
                    case GPPLParser.EndOfLineContext eol:
                        VisitEndOfLine(eol);
                        break;
                    case GPPLParser.ConditionalStatementContext cond:
                        VisitConditional(cond);
                        break;
                    case GPPLParser.WhileStatementContext wh:
                        VisitWhile(wh);
                        break;
                    case GPPLParser.ExpressionContext ex:
                        VisitExpression(ex);
                        break;
                    default:
                        VisitChildren(child);
                        break;
                }
            }
        }

        private void VisitEndOfLine(GPPLParser.EndOfLineContext ctx)
        {
            var comment = ctx.Comment();
            if (comment is not null)
            {
                // A comment alone on its line gets the current indentation. A comment that follows
                // code is aligned to its source column instead.
                if (_atLineStart)
                {
                    _sb.Append(MakeIndent(_indent));
                }
                else
                {
                    // For example, a comment at source column 20 on a line whose output is 14
                    // characters long gets 6 spaces. If the output already reaches column 22, the
                    // gap is -2 and a single space is used.
                    var sourceCol = comment.Symbol.Column;
                    var outputCol = _sb.Length - _lineStartLength;
                    var gap = sourceCol - outputCol;
                    _sb.Append(' ', gap >= 1 ? gap : 1);
                }

                _sb.Append(comment.GetText());
            }

            // Every NewLine token writes one line ending and resets the per-line spacing state, so
            // each source line break is kept.
            foreach (var nl in ctx.NewLine())
            {
                _ct.ThrowIfCancellationRequested();
                _sb.Append(_eol);
                _lineStartLength = _sb.Length;
                _atLineStart = true;
                _lastWasOperatorOrOpen = true;
                _currentLine++;
            }

            // Clearing the previous token type stops the spacing rules from looking back across a
            // line break. It also blocks the trailing rule that puts a space before a left curly
            // bracket.
            _lastTokenType = -1;
        }

        private void EmitToken(ITerminalNode terminal)
        {
            var token = terminal.Symbol;
            var type = token.Type;
            var text = token.Text;

            // These token types are never emitted.
            if (type == GPPLParser.NewLine || type == GPPLParser.Comment)
                return;

            // Cooperative cancellation check every 64 token emissions.
            if ((++_emitCount & 63) == 0)
                _ct.ThrowIfCancellationRequested();

            // Emit the blank lines between the previous emission and this token's source line.
            if (token.Line > 0)
            {
                var targetLine = token.Line - 1;
                while (_currentLine < targetLine)
                {
                    _sb.Append(_eol);
                    _lineStartLength = _sb.Length;
                    _atLineStart = true;
                    _lastWasOperatorOrOpen = true;
                    _lastTokenType = -1;
                    _currentLine++;
                }
            }

            if (_atLineStart)
            {
                _sb.Append(MakeIndent(_indent));
                _atLineStart = false;
            }
            else if (GetSpaceBefore(type, text))
            {
                _sb.Append(' ');
            }

            _sb.Append(text);
            // A + or - counts as a sign when it follows an operator, an opening token, a comma or
            // the start of a line. For example, in "a = -1" the minus is a sign.
            _lastWasUnary = (type == GPPLParser.Plus || type == GPPLParser.Minus) && _lastWasOperatorOrOpen;
            _lastWasOperatorOrOpen = IsOperatorOrOpen(type);
            _lastTokenType = type;
        }

        /// <summary>
        /// The rules are checked in order and the first match decides. So the bracket and no-space
        /// sets take priority over the operator and keyword rules.
        /// </summary>
        private bool GetSpaceBefore(int type, string text)
        {
            if (type == GPPLParser.RightCurlyBracket)
                return true;

            if (_lastTokenType == GPPLParser.LeftCurlyBracket)
                return true;

            if (NoSpaceBefore.Contains(type))
                return false;

            if (NoSpaceAfter.Contains(_lastTokenType))
                return false;

            // Space before spaced operators.
            if (SpacedOperators.Contains(type))
            {
                // A sign following an operator or opening token keeps its space only
                // when the previous token is itself a spaced operator.
                if ((type == GPPLParser.Plus || type == GPPLParser.Minus) && _lastWasOperatorOrOpen)
                {
                    // For example, "x = -1" keeps the space after "=". After a comma the sign gets
                    // no space, which gives "a,-1", because a comma is an opening token but not a
                    // spaced operator.
                    return SpacedOperators.Contains(_lastTokenType);
                }

                return true;
            }

            // After a spaced operator: space before the next token unless it was a sign.
            if (SpacedOperators.Contains(_lastTokenType))
            {
                // The previous operator was a sign, so its operand stays attached, as in "-1"
                // rather than "- 1".
                if (_lastWasUnary)
                    return false;
                return true;
            }

            if (_lastTokenType == GPPLParser.Comma)
                return true;

            if (_lastTokenType == GPPLParser.Colon)
                return false;

            // Keywords always get space after.
            if (IsKeyword(_lastTokenType))
                return true;

            // Space before keywords following a value token.
            if (IsKeyword(type) && IsValueToken(_lastTokenType))
                return true;

            // Space between value tokens.
            if (IsValueToken(type) && IsValueToken(_lastTokenType))
                return true;

            // A left curly bracket gets a space only when something already precedes it on the
            // line.
            return type == GPPLParser.LeftCurlyBracket && _lastTokenType != -1;
        }

        private static bool IsValueToken(int type) =>
            type switch
            {
                GPPLParser.BooleanConstant
                or GPPLParser.Pi
                or GPPLParser.RightParenthesis
                or GPPLParser.Id
                or GPPLParser.String
                or GPPLParser.Char
                or GPPLParser.Percent
                or GPPLParser.ProcedureName
                or GPPLParser.Integer
                or GPPLParser.Numeric => true,
                _ => false,
            };

        private static bool IsKeyword(int type) =>
            type is (>= GPPLParser.GlobalScope and <= GPPLParser.Inc) or (>= GPPLParser.If and <= GPPLParser.Endw)
                or GPPLParser.NotWord or (>= GPPLParser.And and <= GPPLParser.Col);

        /// <summary>
        /// The value -1 is included so that the start-of-line state counts as an opening context
        /// for sign detection.
        /// </summary>
        private static bool IsOperatorOrOpen(int type) =>
            SpacedOperators.Contains(type)
            || type is GPPLParser.LeftParenthesis or GPPLParser.LeftCurlyBracket or GPPLParser.LeftBracket or GPPLParser.Comma
            || type == -1; // nothing emitted yet

        /// <summary>
        /// A level of 0 or less produces no indentation.
        /// </summary>
        private static string MakeIndent(int level) =>
            level > 0 ? string.Concat(Enumerable.Repeat(IndentUnit, level)) : "";
    }
}
