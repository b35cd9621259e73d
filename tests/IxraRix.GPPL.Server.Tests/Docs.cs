using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace IxraRix.GPPL.Server.Tests;

/// <summary>The services the server wires together, with documents opened into its cache.</summary>
internal sealed class Docs
{
    public const string Uri = "file:///tmp/gppl-tests/a.gpp";

    public GpplLocaleHolder Locale { get; } = new();
    public GpplParseTreeCache Cache { get; }
    public NoopProFeatureProvider Pro { get; } = new();

    public Docs(string? locale = null)
    {
        if (locale is not null) Locale.Initialize(locale);
        Cache = new GpplParseTreeCache(new GpplParserService(Locale), Locale, null, Pro);
    }

    public GpplDocumentAnalysis Open(string text, string uri = Uri) => Cache.UpdateDocument(uri, text, 1);

    public static TextDocumentIdentifier Doc => new(DocumentUri.Parse(Uri));

    public static IEnumerable<Diagnostic> AllDiagnostics(GpplDocumentAnalysis a) =>
        a.Snapshot.ParseDiagnostics
            .Concat(a.SymbolTable?.Diagnostics ?? [])
            .Concat(a.RegionDiagnostics ?? []);

    public static string[] Codes(GpplDocumentAnalysis a) =>
        AllDiagnostics(a).Select(d => d.Code!.Value.String).ToArray();

    /// <summary>A post that uses each statement form once; it ends in endp with no line break.</summary>
    public const string ValidPost =
        "; sample\n" +
        "inc \"common.inc\"\n" +
        "@init_post ; entry\n" +
        "  global numeric feed_rate ; the feed\n" +
        "  global integer count, items[10]\n" +
        "  global string name\n" +
        "  feed_rate = 100.5\n" +
        "  count = 0\n" +
        "  name = 'part' & \"_1\"\n" +
        "endp\n" +
        ";#region Motion\n" +
        "@move(numeric x_pos, integer n)\n" +
        "  local numeric d\n" +
        "  d = abs(x_pos - X :3) * 2 + pi\n" +
        "  if d > 10 and not change(feed_rate) then\n" +
        "    { nb, 'G1 X', x_pos:'#.###', ? 'F' feed_rate }\n" +
        "  elseif even(n)\n" +
        "    print \"even\", n\n" +
        "  else\n" +
        "    trace \"odd\"\n" +
        "  endif\n" +
        "  while count < n\n" +
        "    count = count + 1\n" +
        "    items[count] = strlen(substr(name, 1, 3))\n" +
        "  endw\n" +
        "  call DrawCircle(x_pos, 5)\n" +
        "  call @helper\n" +
        "  return\n" +
        "endp\n" +
        ";#endregion\n" +
        "@helper\n" +
        "  count = count * 2\n" +
        "endp";
}
