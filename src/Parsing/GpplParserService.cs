using Antlr4.Runtime;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>The parse tree, its tokens and the syntax diagnostics of one text.</summary>
public sealed record GpplParseResult(
    GPPLParser.PostContext Tree,
    CommonTokenStream TokenStream,
    IReadOnlyList<Diagnostic> Diagnostics);

/// <summary>
/// Lexes and parses GPPL text. The locale's texts are read at each parse, so a locale set at
/// initialize applies to the messages.
/// </summary>
public sealed class GpplParserService(GpplLocaleHolder localeHolder)
{
    public GpplParseResult Parse(string text)
    {
        var listener = new GpplErrorListener(localeHolder.L10n);

        // The console listeners are removed: stdout carries the protocol.
        var lexer = new GPPLLexer(new AntlrInputStream(text));
        lexer.RemoveErrorListeners();
        lexer.AddErrorListener(listener);

        var tokens = new CommonTokenStream(lexer);
        var parser = new GPPLParser(tokens);
        parser.RemoveErrorListeners();
        parser.AddErrorListener(listener);

        var tree = parser.post();
        return new GpplParseResult(tree, tokens, listener.Diagnostics);
    }
}
