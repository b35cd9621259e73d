namespace IxraRix.GPPL.Server.Parsing;

/// <summary>A single source comment region marker.</summary>
internal readonly record struct GpplRegionMarker(
    GpplRegionMarkerKind Kind,
    string Name,
    int NameStartColumn,
    int NameEndColumn);

/// <summary>Preprocessor &lt;REGION&gt; block.</summary>
/// <param name="Name">Raw identifier after keyword, or empty when absent.</param>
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
