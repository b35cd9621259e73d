using IxraRix.GPPL.Server.Handlers;
using Microsoft.Extensions.Logging.Abstractions;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Tests;

/// <summary>One test a job, each through the handler the server registers for it.</summary>
public class HandlerTests
{
    private const string Post =
        "@init_post\n" +
        "  global numeric speed ; spindle speed\n" +
        "  speed = 100\n" +
        "  if speed > 10 then\n" +
        "    speed = speed / 2\n" +
        "  endif\n" +
        "endp\n" +
        "@cut(numeric depth)\n" +
        "  local numeric mine\n" +
        "  mine = depth + speed\n" +
        "  call @cut(mine)\n" +
        "endp\n";

    private readonly Docs _docs = new();

    public HandlerTests() => _docs.Open(Post);

    private static Position At(int line, int character) => new(line, character);

    [Fact]
    public async Task CompletionAfterCallOffersProceduresOnly()
    {
        _docs.Open(Post.Replace("  call @cut(mine)", "  call "));
        var handler = new GpplCompletionHandler(NullLogger<GpplCompletionHandler>.Instance, _docs.Cache, _docs.Locale, _docs.Pro);

        var items = await handler.Handle(new CompletionParams { TextDocument = Docs.Doc, Position = At(10, 7) }, default);

        Assert.Equal(["@init_post", "@cut", "DrawCircle", "Msg"], items.Select(i => i.Label));
    }

    [Fact]
    public async Task DefinitionOfAUseIsItsDeclaration()
    {
        var handler = new GpplDefinitionHandler(NullLogger<GpplDefinitionHandler>.Instance, _docs.Cache, _docs.Pro);

        var result = await handler.Handle(new DefinitionParams { TextDocument = Docs.Doc, Position = At(9, 17) }, default);

        Assert.Equal(new Range(1, 17, 1, 22), result!.Single().Location!.Range);
    }

    [Fact]
    public async Task ReferencesListDeclarationAndUses()
    {
        var handler = new GpplReferencesHandler(NullLogger<GpplReferencesHandler>.Instance, _docs.Cache, _docs.Pro);

        var result = await handler.Handle(new ReferenceParams
        {
            TextDocument = Docs.Doc, Position = At(2, 2), Context = new ReferenceContext { IncludeDeclaration = true },
        }, default);

        Assert.Equal([1, 2, 3, 4, 4, 9], result!.Select(l => l.Range.Start.Line));
    }

    [Fact]
    public async Task HighlightsMarkTheDeclarationAsWrite()
    {
        var handler = new GpplDocumentHighlightHandler(NullLogger<GpplDocumentHighlightHandler>.Instance, _docs.Cache);

        var result = await handler.Handle(new DocumentHighlightParams { TextDocument = Docs.Doc, Position = At(8, 16) }, default);

        Assert.Equal([(8, DocumentHighlightKind.Write), (9, DocumentHighlightKind.Read), (10, DocumentHighlightKind.Read)],
            result!.Select(h => (h.Range.Start.Line, h.Kind)));
    }

    [Fact]
    public async Task RenameEditsEveryOccurrenceAndRefusesSystemNames()
    {
        var handler = new GpplRenameHandler(NullLogger<GpplRenameHandler>.Instance, _docs.Cache, _docs.Pro);
        var prepare = new GpplPrepareRenameHandler(_docs.Cache);

        var placeholder = await prepare.Handle(new PrepareRenameParams { TextDocument = Docs.Doc, Position = At(10, 8) }, default);
        var edit = await handler.Handle(new RenameParams { TextDocument = Docs.Doc, Position = At(10, 8), NewName = "@mill" }, default);

        Assert.Equal(("@cut", new Range(10, 7, 10, 11)), (placeholder!.PlaceholderRange!.Placeholder, placeholder.PlaceholderRange.Range));
        Assert.Equal([(7, "@mill"), (10, "@mill")], edit!.Changes![DocumentUri.Parse(Docs.Uri)].Select(e => (e.Range.Start.Line, e.NewText)));

        _docs.Open("@init_post\n  numeric a\n  a = FEED\nendp\n");
        Assert.Null(await prepare.Handle(new PrepareRenameParams { TextDocument = Docs.Doc, Position = At(2, 7) }, default));
    }

    [Fact]
    public async Task OutlineNestsVariablesUnderTheirProcedures()
    {
        var handler = new GpplDocumentSymbolHandler(NullLogger<GpplDocumentSymbolHandler>.Instance, _docs.Cache, _docs.Locale);

        var result = await handler.Handle(new DocumentSymbolParams { TextDocument = Docs.Doc }, default);

        var outline = result!.Select(s => s.DocumentSymbol!).ToList();
        Assert.Equal(["@init_post", "@cut"], outline.Select(s => s.Name));
        Assert.Equal(new Range(0, 0, 6, 4), outline[0].Range);
        Assert.Equal([("speed", "global numeric")], outline[0].Children!.Select(c => (c.Name, c.Detail)));
        Assert.Equal("parameters: 1", outline[1].Detail);
    }

    [Fact]
    public async Task FoldingCoversProceduresAndBlocks()
    {
        var handler = new GpplFoldingRangeHandler(NullLogger<GpplFoldingRangeHandler>.Instance, _docs.Cache);

        var result = await handler.Handle(new FoldingRangeRequestParam { TextDocument = Docs.Doc }, default);

        Assert.Equal([(0, 5), (3, 4), (7, 10)], result!.Select(r => (r.StartLine, r.EndLine)).Order());

        _docs.Open("@init_post\n  global integer if_done, while_n\n  if_done = 1\n  while_n = 2\n  if if_done > 0 then\n    if_done = 0\n    while_n = 0\n  endif\nendp\n");
        result = await handler.Handle(new FoldingRangeRequestParam { TextDocument = Docs.Doc }, default);
        Assert.Equal([(0, 7), (4, 6)], result!.Select(r => (r.StartLine, r.EndLine)).Order());
    }

    [Fact]
    public async Task FormattingIndentsBodiesAndSpacesOperators()
    {
        _docs.Open("@p(numeric a,integer b)\nif a>b then\n{nb,'X' a:'#.#'}\nendif\nendp ; done");
        var handler = new GpplDocumentFormattingHandler(NullLogger<GpplDocumentFormattingHandler>.Instance, _docs.Cache);

        var result = await handler.Handle(new DocumentFormattingParams { TextDocument = Docs.Doc }, default);

        Assert.Equal("@p(numeric a, integer b)\n  if a > b then\n    { nb, 'X' a:'#.#' }\n  endif\nendp ; done\n", result!.Single().NewText);
    }

    [Fact]
    public async Task SemanticTokensClassifyKeywordsTypesAndSymbols()
    {
        _docs.Open("@p\n  global numeric n ; note\n  if n > 'x' then\n    n = 12\n  endif\nendp\n");
        var handler = new GpplSemanticTokensHandler(NullLogger<GpplSemanticTokensHandler>.Instance, _docs.Cache);

        var tokens = await handler.Handle(new SemanticTokensParams { TextDocument = Docs.Doc }, default);

        // Each token is five numbers; the fourth is the type: 0 variable, 1 function, 3 keyword,
        // 4 string, 5 number, 6 comment, 7 operator, 8 namespace, 9 class.
        var types = tokens!.Data.Where((_, i) => i % 5 == 3);
        Assert.Equal([1, 8, 9, 0, 6, 3, 0, 7, 4, 3, 0, 7, 5, 3, 3], types);
    }

    [Fact]
    public async Task IncludeLinksToAFileBesideTheDocument()
    {
        var dir = Directory.CreateTempSubdirectory("gppl-link").FullName;
        File.WriteAllText(Path.Combine(dir, "common.inc"), "");
        var uri = DocumentUri.FromFileSystemPath(Path.Combine(dir, "a.gpp"));
        _docs.Open("inc \"common.inc\"\ninc \"missing.inc\"\n", uri.ToString());
        var handler = new GpplDocumentLinkHandler(NullLogger<GpplDocumentLinkHandler>.Instance, _docs.Cache);

        var links = await handler.Handle(new DocumentLinkParams { TextDocument = new TextDocumentIdentifier(uri) }, default);

        Assert.Equal((new Range(0, 4, 0, 16), Path.Combine(dir, "common.inc")), (links!.Single().Range, links.Single().Target!.GetFileSystemPath()));

        _docs.Open("inc \"common.inc\"\n", "untitled:Untitled-1");
        Assert.Null(await handler.Handle(new DocumentLinkParams { TextDocument = new TextDocumentIdentifier("untitled:Untitled-1") }, default));
    }

    [Fact]
    public async Task QuickFixesAnswerTheirDiagnostics()
    {
        var analysis = _docs.Open("@p\n  numeric a\n  if a > 1\n    a = 2\nendp\n");
        var handler = new GpplCodeActionHandler(_docs.Cache, new GpplServerSettings(), _docs.Pro);

        var result = await handler.Handle(new CodeActionParams
        {
            TextDocument = Docs.Doc, Range = new Range(0, 0, 0, 0),
            Context = new CodeActionContext { Diagnostics = new Container<Diagnostic>(Docs.AllDiagnostics(analysis)) },
        }, default);

        Assert.Equal(["Insert 'endif'", "Generate '@init_post' procedure", "Generate '@init_inc' procedure"],
            result!.Select(a => a.CodeAction!.Title));

        analysis = _docs.Open("@init_post\n  numeric a\n  a = 1");
        result = await handler.Handle(new CodeActionParams
        {
            TextDocument = Docs.Doc, Range = new Range(0, 0, 0, 0),
            Context = new CodeActionContext { Diagnostics = new Container<Diagnostic>(Docs.AllDiagnostics(analysis)) },
        }, default);
        var edit = result!.Single().CodeAction!.Edit!.Changes![DocumentUri.Parse(Docs.Uri)].Single();
        Assert.Equal((new Range(2, 7, 2, 7), "\nendp"), (edit.Range, edit.NewText));
    }
}
