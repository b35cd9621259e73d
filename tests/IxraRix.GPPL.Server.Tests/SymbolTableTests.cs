/*
 * Exercises GPPL semantic analysis through the Docs helper: each test opens source text with a
 * fresh Docs, then checks the diagnostic codes, severity and message, or queries the resulting
 * SymbolTable. The tests cover one code per semantic rule, assignment type checks, the softer
 * handling of undeclared names when a file is included, position lookup, scope visibility, and
 * names read from a .vmid file next to the document.
 */
using IxraRix.GPPL.Server.Parsing;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace IxraRix.GPPL.Server.Tests;

public class SymbolTableTests
{
    /// <summary>
    /// An unknown variable and a call to an unknown procedure must both yield GPPL2007.
    /// </summary>
    [Theory]
    [InlineData("GPPL2001", "@init_post\n  global numeric FEED\nendp\n")]
    [InlineData("GPPL2002", "@init_post\n  global numeric a\n  global numeric a\nendp\n")]
    [InlineData("GPPL2003", "@init_post\n  numeric a\n  integer a\nendp\n")]
    [InlineData("GPPL2004", "@init_post\n  global numeric a\nendp\n@p\n  local numeric a\nendp\n")]
    [InlineData("GPPL2005", "@p\n  numeric a\nendp\n")]
    [InlineData("GPPL2006", "@init_post\n  numeric a\nendp\n@p\n  global numeric g\nendp\n")]
    [InlineData("GPPL2007", "@init_post\n  numeric a\n  a = b\nendp\n")]
    [InlineData("GPPL2007", "@init_post\n  call nosuchproc(1)\nendp\n")]
    [InlineData("GPPL2008", "@init_post\n  numeric a\n  a = 'text'\nendp\n")]
    [InlineData("GPPL2009", "@init_post\n;#region Setup\n  numeric a\nendp\n;#endregion\n")]
    public void EachSemanticRuleReportsItsCode(string code, string text)
    {
        // Comparing against a one-element array means the listed code must be the only diagnostic,
        // so a rule that also fires another code fails here.
        Assert.Equal([code], Docs.Codes(new Docs().Open(text)));
    }

    [Theory]
    [InlineData("logical b\n  b = (1)", false)]
    [InlineData("logical b\n  b = 2", true)]
    [InlineData("integer n\n  n = 4 / 2", false)]
    [InlineData("integer n\n  string s\n  s = n", true)]
    [InlineData("integer n\n  n = strlen('abc')", false)]
    public void AssignmentTypeRules(string body, bool mismatch)
    {
        // The body is inserted after a two-space indent, so each later body line carries its own
        // "\n  " indent.
        var codes = Docs.Codes(new Docs().Open($"@init_post\n  {body}\nendp\n"));

        // Only the presence of GPPL2008 is checked, so other diagnostics in the same text do not
        // affect the outcome.
        Assert.Equal(mismatch, codes.Contains("GPPL2008"));
    }

    [Fact]
    public void UndeclaredNameIsOnlyAHintWhenAFileIsIncluded()
    {
        // Single() demands exactly one diagnostic, so the inc line must downgrade the undeclared
        // 'b' without adding any other report.
        var diagnostic = Docs.AllDiagnostics(new Docs().Open("inc 'lib.inc'\n@init_post\n  numeric a\n  a = b\nendp\n")).Single();

        Assert.Equal((DiagnosticSeverity.Hint, "GPPL2007"), (diagnostic.Severity, diagnostic.Code!.Value.String));
        Assert.Equal("'b' is not declared in this file; it may come from an included file", diagnostic.Message);
    }

    [Fact]
    public void SymbolIsFoundAtAReferenceAndJustAfterIt()
    {
        var table = new Docs().Open("@init_post\n  numeric speed\n  speed = 1\nendp\n").SymbolTable!;

        // Positions are zero-based; in "  speed = 1" the name covers columns 2 to 6, so column 3
        // is inside it and column 7 is just past its end.
        Assert.Equal("speed", table.FindSymbolAtPosition(new Position(2, 3))?.Name);
        Assert.Equal("speed", table.FindSymbolAtPosition(new Position(2, 7))?.Name);
        // Column 9 is the space after '=', away from any name.
        Assert.Null(table.FindSymbolAtPosition(new Position(2, 9)));
    }

    [Fact]
    public void ScopeOffersOwnLocalsAndGlobalsButNotAnotherProceduresLocals()
    {
        var table = new Docs().Open(
            "@init_post\n  global numeric g\nendp\n@a(numeric p)\n  numeric mine\nendp\n@b\n  numeric theirs\nendp\n").SymbolTable!;

        var names = table.FindVisibleInScope("@a").Select(s => s.Name).ToArray();

        // The expected order follows declaration order, and @b's local 'theirs' is excluded.
        Assert.Equal(["@init_post", "g", "@a", "p", "mine", "@b"], names);
    }

    [Fact]
    public void VmidVariableBesideTheDocumentResolves()
    {
        var dir = Directory.CreateTempSubdirectory("gppl-vmid").FullName;
        // The .vmid file sits in the same directory as the document URI; m.gpp itself is never
        // written.
        File.WriteAllText(Path.Combine(dir, "m.vmid"),
            "<Machine><MachineParams><Param GppName=\"SubSpdStand\" ValueType=\"3\" GuiName=\"Speed\"/></MachineParams></Machine>");
        var uri = new Uri(Path.Combine(dir, "m.gpp")).AbsoluteUri;

        var analysis = new Docs().Open("@init_post\n  numeric a\n  a = SubSpdStand\nendp\n", uri);

        Assert.Empty(Docs.Codes(analysis));
        var symbol = analysis.SymbolTable!.FindSymbolAtPosition(new Position(2, 7))!;
        // SubSpdStand resolves as a numeric symbol marked with the Vmid modifier.
        Assert.Equal((GpplType.Numeric, GpplSymbolModifiers.Vmid), (symbol.Type, symbol.Modifiers));
    }
}
