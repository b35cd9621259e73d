namespace IxraRix.GPPL.Server.Tests;

public class ParserTests
{
    [Theory]
    [InlineData(Docs.ValidPost)]
    [InlineData(";#region Main\n@init_post\n  global numeric a\n  a = 1\nendp\n;#endregion")]
    [InlineData("@init_post\n  global numeric a\n  a = 1\nendp ; done")]
    public void ValidPostParsesWithoutDiagnostics(string text)
    {
        var analysis = new Docs().Open(text);

        Assert.Empty(analysis.Snapshot.ParseDiagnostics);
        Assert.Empty(Docs.Codes(analysis));
    }

    [Theory]
    [InlineData("@init_post\n  numeric a\n  a = (1 + 2\nendp\n", "GPPL1010", "Missing closing parenthesis ')'")]
    [InlineData("@init_post\n  numeric a\n", "GPPL1020", "Missing 'endp': the procedure is not closed")]
    [InlineData("@init_post\n  numeric a\n  if a > 1\n    a = 2\nendp\n", "GPPL1021", "Missing 'endif' before 'endp'")]
    [InlineData("@init_post\n  string s\n  s = \"abc\nendp\n", "GPPL1001", "Unterminated string literal")]
    [InlineData("@init_post\n  numeric a\n  a = 1 $ 2\nendp\n", "GPPL1002", "Unexpected character '$'")]
    public void SyntaxErrorsGetTheirCodeAndReadableMessage(string text, string code, string message)
    {
        var first = new Docs().Open(text).Snapshot.ParseDiagnostics[0];

        Assert.Equal(code, first.Code!.Value.String);
        Assert.Equal(message, first.Message);
    }

    [Fact]
    public void TooDeepNestingIsReportedAloneWithoutAnalysis()
    {
        var analysis = new Docs().Open("@init_post\n  numeric a\n  a = " + new string('(', 200) + "1\nendp\n");

        Assert.Equal("GPPL3003", analysis.LimitDiagnostic!.Code!.Value.String);
        Assert.Null(analysis.SymbolTable);
    }

    [Fact]
    public void AnOlderVersionDoesNotReplaceANewerOne()
    {
        var docs = new Docs();
        docs.Cache.UpdateDocument(Docs.Uri, "@init_post\nendp\n", version: 3);

        var kept = docs.Cache.UpdateDocument(Docs.Uri, "@stale\nendp\n", version: 2);

        Assert.Equal(3, kept.Version);
        Assert.Equal("@init_post", docs.Cache.GetAnalysis(Docs.Uri)!.SymbolTable!.GetProcedures().Single().Name);
    }
}
