using IxraRix.GPPL.Server.Handlers;
using Microsoft.Extensions.Logging.Abstractions;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace IxraRix.GPPL.Server.Tests;

public class LocalizationTests
{
    private const string Duplicate = "@init_post\n  global numeric a\n  global numeric a\nendp\n";

    [Theory]
    [InlineData("ru-RU", "Глобальная переменная 'a' уже объявлена")]
    [InlineData("fr", "Global variable 'a' is already declared")]
    public void DiagnosticsReadInTheInitializedLocale(string locale, string message)
    {
        Assert.Equal(message, Docs.AllDiagnostics(new Docs(locale).Open(Duplicate)).Single().Message);
    }

    [Fact]
    public void UnterminatedStringKeepsItsCodeInAnotherLocale()
    {
        var diagnostic = new Docs("de").Open("@init_post\n  string s\n  s = \"abc\nendp\n").Snapshot.ParseDiagnostics[0];

        Assert.Equal(("GPPL1001", "Nicht abgeschlossene Zeichenkette"), (diagnostic.Code!.Value.String, diagnostic.Message));
    }

    [Fact]
    public async Task SystemVariableHoversWithItsSummary()
    {
        var docs = new Docs("de");
        docs.Open("@init_post\n  numeric a\n  a = FEED\n  call DrawCircle(a, 5)\nendp\n");

        var hover = await Hover(docs, new Position(2, 7));

        Assert.Contains("_Aktueller Vorschub._", hover);
        Assert.Equal("**Systemprozedur** `DrawCircle`  \n_Zeichnet einen Kreis in der Bahnvorschau._", await Hover(docs, new Position(3, 9)));
    }

    [Fact]
    public async Task BuiltinHoverShowsSignatureCategoryAndSummary()
    {
        var docs = new Docs();
        docs.Open("@init_post\n  numeric a\n  a = round(a :2)\nendp\n");

        var hover = await Hover(docs, new Position(2, 7));

        Assert.StartsWith("```gppl\nround(numeric x [:integer digits]) → numeric\n```\n\n_numeric function_\n\nx rounded", hover);
    }

    [Fact]
    public async Task BuiltinSignatureHelpMarksTheActiveParameter()
    {
        var docs = new Docs("ru");
        docs.Open("@init_post\n  string s\n  s = substr(s, 1, \nendp\n");
        var handler = new GpplSignatureHelpHandler(NullLogger<GpplSignatureHelpHandler>.Instance, docs.Cache, docs.Locale);

        var help = (await handler.Handle(new SignatureHelpParams { TextDocument = Docs.Doc, Position = new Position(2, 19) }, default))!;

        Assert.Equal("substr(string text, integer start, integer length)", help.Signatures.Single().Label);
        Assert.Equal(2, help.ActiveParameter);
        Assert.Equal("length символов строки, начиная с позиции start.", help.Signatures.Single().Documentation!.MarkupContent!.Value);
    }

    [Fact]
    public async Task BuiltinCompletesAsASnippetOfItsRequiredParameters()
    {
        var docs = new Docs();
        docs.Open("@init_post\n  numeric a\n  a = \nendp\n");
        var handler = new GpplCompletionHandler(NullLogger<GpplCompletionHandler>.Instance, docs.Cache, docs.Locale, docs.Pro);

        var items = await handler.Handle(new CompletionParams { TextDocument = Docs.Doc, Position = new Position(2, 6) }, default);

        var pow = items.Single(i => i.Label == "pow");
        Assert.Equal(("pow(${TM_SELECTED_TEXT:${1:base}}, ${2:exponent})", InsertTextFormat.Snippet), (pow.InsertText, pow.InsertTextFormat));
        Assert.Equal("currentsetup()", items.Single(i => i.Label == "currentsetup").InsertText);
    }

    internal static async Task<string> Hover(Docs docs, Position position)
    {
        var handler = new GpplHoverHandler(NullLogger<GpplHoverHandler>.Instance, docs.Cache, docs.Locale, docs.Pro);
        var hover = await handler.Handle(new HoverParams { TextDocument = Docs.Doc, Position = position }, default);
        return hover!.Contents.MarkupContent!.Value;
    }
}
