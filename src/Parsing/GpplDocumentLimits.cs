namespace IxraRix.GPPL.Server.Parsing;

using System.Globalization;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;

/// <summary>
/// Document-wide resource limits: protects the ANTLR parse against pathologically large or weirdly
/// nested input. Violations raise a Warning diagnostic.
/// </summary>
public static class GpplDocumentLimits
{
    /// <summary>10 MiB measured in <c>string.Length</c> (UTF-16 chars), not bytes.</summary>
    public const int MaxDocumentSize = 10 * 1024 * 1024;

    /// <summary>Parenthesis/brace nesting cap — the designed ANTLR guard for expression-recursion stack overflow.</summary>
    public const int MaxNestingDepth = 128;

    /// <summary>
    /// The GPPL3002 (too large) or GPPL3003 (nesting too deep) diagnostic for <paramref name="text"/>, or
    /// null if it is within limits. The size check runs first (O(1)) on the untrusted content;
    /// the nesting scan only runs on documents that pass it.
    /// </summary>
    public static Diagnostic? Check(string text, L10n l10n)
    {
        // Comparing Length is O(1), so an oversized document is rejected before the linear nesting
        // scan runs.
        if (text.Length > MaxDocumentSize)
        {
            return new Diagnostic
            {
                Range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(0, 0, 0, 1),
                Severity = DiagnosticSeverity.Warning,
                Source = GpplConstants.LimitDiagnosticSource,
                Code = GpplConstants.LimitCodes.DocumentTooLarge,
                Message = l10n.Get("diag.document_too_large", FormatMb(text.Length), FormatMb(MaxDocumentSize)),
            };
        }

        if (TryFindNestingViolation(text, out var line, out var col))
        {
            return new Diagnostic
            {
                Range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(line, col, line, col + 1),
                Severity = DiagnosticSeverity.Warning,
                Source = GpplConstants.LimitDiagnosticSource,
                Code = GpplConstants.LimitCodes.NestingTooDeep,
                Message = l10n.Get("diag.nesting_too_deep", MaxNestingDepth),
            };
        }

        return null;
    }

    /// <summary>
    /// Divides by 1024*1024 and uses the invariant culture, so 10485760 chars is always formatted
    /// as "10.0" regardless of locale.
    /// </summary>
    private static string FormatMb(long chars) => (chars / (1024.0 * 1024.0)).ToString("F1", CultureInfo.InvariantCulture);

    /// <summary>
    /// Single linear, string-aware pass for bracket nesting. Strings (<c>"…"</c>, <c>'…'</c>) can't span
    /// lines in GPPL, so an unclosed quote never extends past its line's end. Comment text
    /// (<c>;…</c> to EOL) is skipped because a quote inside a comment would otherwise flip the tracker
    /// into "in string" for the rest of the line.
    /// </summary>
    private static bool TryFindNestingViolation(string text, out int line, out int col)
    {
        var depth = 0;
        var line0 = 0;
        var col0 = 0;
        var quote = '\0';
        var inComment = false;

        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];

            // A line break ends both a comment and any unclosed string, since neither can span
            // lines.
            if (c is '\n' or '\r')
            {
                inComment = false;
                quote = '\0';
                // A CRLF pair counts as one line break, so the line number advances only once.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                line0++;
                // col0 holds the offset of the first character on the new line; the column is
                // later computed as i - col0.
                col0 = i + 1;
                continue;
            }

            if (inComment)
            {
                continue;
            }

            if (quote != '\0')
            {
                // Only the quote character that opened the string can close it, so a ' inside "…"
                // is ignored.
                if (c == quote)
                {
                    quote = '\0';
                }
                else if (c == '\\' && i + 1 < text.Length && text[i + 1] is not ('\n' or '\r'))
                {
                    // Don't skip a `\`-pair when it straddles a newline — the newline must still
                    // reach the branch above to bump `line0`.
                    i++;
                }

                continue;
            }

            switch (c)
            {
                case ';':
                    inComment = true;
                    break;
                case '"':
                case '\'':
                    quote = c;
                    break;
                // Parentheses and braces share one depth counter; the violation reported is the
                // first opener that pushes depth to 129.
                case '(' or '{':
                    depth++;
                    if (depth > MaxNestingDepth)
                    {
                        line = line0;
                        col = i - col0;
                        return true;
                    }

                    break;
                case ')' or '}':
                    // A stray closer never drives depth below zero, so unbalanced ')' cannot hide
                    // deeper nesting that follows.
                    if (depth > 0)
                    {
                        depth--;
                    }

                    break;
            }
        }

        line = 0;
        col = 0;
        return false;
    }
}
