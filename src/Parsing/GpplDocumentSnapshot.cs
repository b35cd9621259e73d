/*
 * Bundles a parsed document's tree, tokens, text and parse diagnostics, and pairs that snapshot
 * with its symbol table and optional extra results.
 */
namespace IxraRix.GPPL.Server.Parsing;

using Antlr4.Runtime;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

public sealed record GpplDocumentSnapshot(
    GPPLParser.PostContext Tree,
    IReadOnlyList<IToken> Tokens,
    string Text,
    IReadOnlyList<Diagnostic> ParseDiagnostics)
{
    private string[]? _lines;
    private string? _eol;

    /// <summary>
    /// Text is split on '\n' only, so CRLF lines keep a trailing '\r'; both values are computed
    /// once, on first read.
    /// </summary>
    public string[] Lines => _lines ?? (_lines = Text.Split('\n'));
    public string Eol => _eol ?? (_eol = Text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n");
}

public sealed record GpplDocumentAnalysis(
    GpplDocumentSnapshot Snapshot,
    GpplSymbolTable SymbolTable,
    Diagnostic? LimitDiagnostic = null,
    int? Version = null,
    IReadOnlyList<Diagnostic>? RegionDiagnostics = null);
