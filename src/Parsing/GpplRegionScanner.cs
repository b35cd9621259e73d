namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// A single source comment region marker: a parsed <c>;#region</c> / <c>;#endregion</c> line.
/// Columns are zero-based; the name span covers the characters between <c>#region</c> and any
/// trailing whitespace.
/// </summary>
internal readonly record struct GpplRegionMarker(
    GpplRegionMarkerKind Kind,
    string Name,
    int NameStartColumn,
    int NameEndColumn);

/// <summary>Preprocessor &lt;REGION&gt; block: the extent of a <c>;#region ... ;#endregion</c> pair.</summary>
/// <param name="StartLine">Zero-based line of the opening marker.</param>
/// <param name="EndLine">Zero-based line of the closing marker.</param>
/// <param name="Name">Raw identifier after keyword, or empty when absent.</param>
/// <param name="NameStartColumn">Zero-based start column of the name on the opening marker.</param>
/// <param name="NameEndColumn">Zero-based end column of the name on the opening marker.</param>
/// <param name="IsClosed">False when no matching <c>;#endregion</c> was found (block extends to EOF).</param>
internal sealed record GpplRegionBlock(
    int StartLine,
    int EndLine,
    string Name,
    int NameStartColumn,
    int NameEndColumn,
    bool IsClosed)
{
    /// <summary>
    /// Blocks without a name get a fixed placeholder for messages; Name itself stays empty.
    /// </summary>
    public string DisplayName => string.IsNullOrEmpty(Name) ? "UNNAMED_REGION" : Name;

    public OmniSharp.Extensions.LanguageServer.Protocol.Models.Range GetRange(int endLineLength) =>
        new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(
            new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(StartLine, 0),
            new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(EndLine, System.Math.Max(0, endLineLength)));

    /// <summary>
    /// The selection spans the name on the start line; for an unnamed block it depends on whatever
    /// columns the scanner stored.
    /// </summary>
    public OmniSharp.Extensions.LanguageServer.Protocol.Models.Range SelectionRange =>
        new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(
            new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(StartLine, NameStartColumn),
            new OmniSharp.Extensions.LanguageServer.Protocol.Models.Position(StartLine, NameEndColumn));
}

/// <summary>
/// Region scanner: tracks <c>;#region Name</c> / <c>;#endregion</c> marker lines in GPPL source.
/// Regions can nest. This scanner is line-oriented.
/// </summary>
internal static class GpplRegionScanner
{
    private const string RegionKeyword = "#region";
    private const string EndRegionKeyword = "#endregion";

    /// <summary>
    /// Parses a single line of source and returns the marker it contains, if any.
    /// </summary>
    public static GpplRegionMarkerKind GetMarkerKind(string line) => ParseMarker(line).Kind;

    /// <summary>
    /// Parses a single line of source and returns the marker it contains, if any.
    /// Returns <see cref="GpplRegionMarkerKind.None"/> with a default name for non-marker lines.
    /// </summary>
    public static GpplRegionMarker ParseMarker(string line)
    {
        int i = 0;
        while (i < line.Length && IsHorizontalWhitespace(line[i]))
        {
            i++;
        }

        if (i >= line.Length || line[i] != ';')
        {
            // default has Kind None (the first enum member) and a null Name, not an empty
            // string.
            return default;
        }

        i++;
        while (i < line.Length && IsHorizontalWhitespace(line[i]))
        {
            i++;
        }

        if (i >= line.Length || line[i] != '#')
        {
            return default;
        }

        // #endregion is tested before #region, though the whitespace check after the keyword
        // would also keep "#endregion" from matching as "#region".
        if (MatchesKeywordAt(line, i, EndRegionKeyword))
        {
            return new GpplRegionMarker(
                GpplRegionMarkerKind.End,
                string.Empty,
                i,
                i + EndRegionKeyword.Length);
        }

        if (MatchesKeywordAt(line, i, RegionKeyword))
        {
            // The name is everything after the keyword up to the trimmed line end, inner
            // spaces included; "Tool change" stays one name.
            int nameStart = i + RegionKeyword.Length;
            while (nameStart < line.Length && IsHorizontalWhitespace(line[nameStart]))
            {
                nameStart++;
            }

            int nameEnd = line.Length;
            // nameEnd never goes below nameStart, so a name made only of whitespace gives an
            // empty span and falls through to the bare-keyword marker.
            while (nameEnd > nameStart && IsMarkerTrailingCharacter(line[nameEnd - 1]))
            {
                nameEnd--;
            }

            string name = nameStart < nameEnd ? line[nameStart..nameEnd] : string.Empty;
            if (name.Length > 0)
            {
                return new GpplRegionMarker(GpplRegionMarkerKind.Start, name, nameStart, nameEnd);
            }

            // Bare `;#region` with no name — still a marker, spanning the keyword.
            return new GpplRegionMarker(
                GpplRegionMarkerKind.Start,
                string.Empty,
                i,
                i + RegionKeyword.Length);
        }

        return default;
    }

    /// <summary>
    /// Scans the given source lines and returns a flat list of region blocks (both closed and
    /// unclosed). The order of results is deterministic: blocks are returned sorted by
    /// <see cref="GpplRegionBlock.StartLine"/>, with ties broken by descending end line (i.e.
    /// outer regions before their children when they share a start line).
    /// </summary>
    public static IReadOnlyList<GpplRegionBlock> Scan(string[] lines)
    {
        // Returning early here keeps lastLine below from becoming -1.
        if (lines.Length == 0)
        {
            return Array.Empty<GpplRegionBlock>();
        }

        var result = new List<GpplRegionBlock>();
        var stack = new Stack<(int StartLine, GpplRegionMarker Marker)>();

        for (int line = 0; line < lines.Length; line++)
        {
            var marker = ParseMarker(lines[line]);
            if (marker.Kind == GpplRegionMarkerKind.Start)
            {
                stack.Push((line, marker));
                continue;
            }

            // An End with no open region is ignored, so a stray ";#endregion" makes no block
            // and does not disturb later pairs.
            if (marker.Kind != GpplRegionMarkerKind.End || stack.Count == 0)
            {
                continue;
            }

            // The stack pairs each End with the most recent unclosed Start, which is what
            // makes nested regions close innermost first.
            var (startLine, opening) = stack.Pop();
            result.Add(new GpplRegionBlock(
                startLine,
                EndLine: line,
                opening.Name,
                opening.NameStartColumn,
                opening.NameEndColumn,
                IsClosed: true));
        }

        // Any remaining opening marker is unclosed; emit a block that extends to the last line
        // of the file.
        var lastLine = lines.Length - 1;
        // Popped innermost first; every leftover Start becomes a block ending on the last
        // line, so unclosed outer and inner blocks can share an EndLine.
        while (stack.Count > 0)
        {
            var (startLine, opening) = stack.Pop();
            result.Add(new GpplRegionBlock(
                startLine,
                EndLine: lastLine,
                opening.Name,
                opening.NameStartColumn,
                opening.NameEndColumn,
                IsClosed: false));
        }

        // Blocks are added in closing order, not opening order, so this sort restores start
        // order; with a stack, two blocks only share a start line if that line is entered
        // once, so the tie-break only fixes order.
        result.Sort((a, b) =>
        {
            int cmp = a.StartLine.CompareTo(b.StartLine);
            return cmp != 0 ? cmp : b.EndLine.CompareTo(a.EndLine);
        });

        return result;
    }

    private static bool MatchesKeywordAt(string line, int index, string keyword)
    {
        // Bounds check first, so a short line such as ";#reg" simply does not match rather
        // than reading past its end.
        if (index + keyword.Length > line.Length)
        {
            return false;
        }

        for (int i = 0; i < keyword.Length; i++)
        {
            if (line[index + i] != keyword[i])
            {
                return false;
            }
        }

        // Require the keyword to be followed by whitespace, an end-of-line, or a carriage
        // return (CRLF source files on Windows).
        int after = index + keyword.Length;
        // Accepting only whitespace or end of line after the keyword keeps longer words out:
        // ";#regionX" is not a Start and ";#endregions" is not an End.
        return after == line.Length || line[after] is '\r' || char.IsWhiteSpace(line[after]);
    }

    /// <summary>
    /// Trailing '\r' and whitespace are trimmed, so "  ;#region Feed  \r" gives the name "Feed"
    /// with columns 12..16.
    /// </summary>
    private static bool IsMarkerTrailingCharacter(char c) =>
        c is '\r' || char.IsWhiteSpace(c);

    /// <summary>
    /// Horizontal whitespace leaves out '\r', so a line holding only "\r" is not skipped past
    /// and ';' is looked for at the CR instead.
    /// </summary>
    private static bool IsHorizontalWhitespace(char c) => c != '\r' && char.IsWhiteSpace(c);
}
