using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// The symbols of one document as <see cref="GpplSymbolTableBuilder"/> found them, with the
/// lookups the handlers ask for. Names compare case-insensitively, as in the builder.
/// </summary>
public sealed class GpplSymbolTable
{
    private readonly Dictionary<string, List<GpplSymbol>> _byName;

    public GpplSymbolTable(
        Dictionary<string, List<GpplSymbol>> byName,
        List<GpplSymbol> allSymbols,
        List<Diagnostic> diagnostics,
        List<GpplExtraToken> extraTokens,
        Dictionary<string, GpplVmidVariable> vmidLookup,
        List<GpplUnresolvedReference> unresolvedReferences)
    {
        _byName = byName;
        AllSymbols = allSymbols;
        Diagnostics = diagnostics;
        ExtraTokens = extraTokens;
        VmidVariables = vmidLookup;
        UnresolvedReferences = unresolvedReferences;
    }

    /// <summary>Every registered symbol in registration order, system and VMID symbols included.</summary>
    public IReadOnlyList<GpplSymbol> AllSymbols { get; }

    public IReadOnlyList<Diagnostic> Diagnostics { get; }

    public IReadOnlyList<GpplExtraToken> ExtraTokens { get; }

    public IReadOnlyDictionary<string, GpplVmidVariable> VmidVariables { get; }

    public IReadOnlyList<GpplUnresolvedReference> UnresolvedReferences { get; }

    public IReadOnlyList<GpplSymbol> FindByName(string name) =>
        _byName.TryGetValue(name, out var list) ? list : [];

    /// <summary>The document's own procedures in source order; system procedures are not among them.</summary>
    public IReadOnlyList<GpplSymbol> GetProcedures() =>
        AllSymbols.Where(s => s.Kind == GpplSymbolKind.Procedure && !IsSystem(s)).ToList();

    public IReadOnlyList<GpplSymbol> GetParametersForProcedure(string procedureName) =>
        AllSymbols.Where(s => s.Kind == GpplSymbolKind.Parameter && IsOwnedBy(s, procedureName)).ToList();

    /// <summary>The user procedure whose full range covers the position's line.</summary>
    public GpplSymbol? FindProcedureAtPosition(Position position) =>
        GetProcedures().FirstOrDefault(p => p.FullRange is { } r
            && r.Start.Line <= position.Line && position.Line <= r.End.Line);

    /// <summary>
    /// The symbol defined or referenced at the position; the end column counts, so a cursor just
    /// after a name still finds it.
    /// </summary>
    public GpplSymbol? FindSymbolAtPosition(Position position) =>
        AllSymbols.FirstOrDefault(s => Contains(s.DefinitionRange, position)
            || s.References.Exists(r => Contains(r.Range, position)));

    /// <summary>
    /// What a cursor inside the procedure can name: the document's procedures, its globals (VMID
    /// ones included), and that procedure's parameters and locals.
    /// </summary>
    public IReadOnlyList<GpplSymbol> FindVisibleInScope(string? procedureName) =>
        AllSymbols.Where(s => !IsSystem(s) && (s.Kind == GpplSymbolKind.Procedure
            || s.Scope.Kind == GpplScopeKind.Global
            || (procedureName is not null && IsOwnedBy(s, procedureName)))).ToList();

    private static bool IsSystem(GpplSymbol s) => s.Modifiers.HasFlag(GpplSymbolModifiers.System);

    private static bool IsOwnedBy(GpplSymbol s, string procedureName) =>
        string.Equals(s.Scope.OwningProcedure, procedureName, StringComparison.OrdinalIgnoreCase);

    private static bool Contains(Range range, Position p) =>
        (p.Line > range.Start.Line || (p.Line == range.Start.Line && p.Character >= range.Start.Character))
        && (p.Line < range.End.Line || (p.Line == range.End.Line && p.Character <= range.End.Character));
}
