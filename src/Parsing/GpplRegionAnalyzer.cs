/*
 * Warns about closed region blocks that start and end in different procedures, or with only one
 * end inside a procedure. The scanner turns lines into blocks, the symbol table finds the
 * procedure at each end line, and the two results are compared by reference.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using System.Collections.Generic;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Compares the procedures covering the start and end lines of closed region blocks; emits GPPL2009 when they disagree.
/// </summary>
internal static class GpplRegionAnalyzer
{
    public static IReadOnlyList<Diagnostic> CollectCrossingDiagnostics(
        string[]? lines,
        GpplSymbolTable symbolTable,
        L10n l10n)
    {
        // A null line array counts as empty, so no blocks and no diagnostics come back.
        var blocks = GpplRegionScanner.Scan(lines ?? Array.Empty<string>());
        if (blocks.Count == 0)
        {
            return Array.Empty<Diagnostic>();
        }

        var items = new List<Diagnostic>();

        foreach (var block in blocks)
        {
            // Unclosed blocks are skipped, since their end line is only the file's last line.
            if (block.IsClosed)
            {
                var procForStart = FindProcedureCoveringLine(symbolTable, block.StartLine);
                var procForEnd = FindProcedureCoveringLine(symbolTable, block.EndLine);
                // Both null (region outside any procedure) or the same symbol means no crossing.
                if (ReferenceEquals(procForStart, procForEnd))
                {
                    continue;
                }

                var name = block.DisplayName;
                // With both ends in procedures, the "between" text is used; start only gives
                // "out"; otherwise the end must be non-null, giving "in".
                var message = procForStart is not null && procForEnd is not null
                    ? l10n.Get("diag.region_crosses_procedure_between", name, procForStart.Name, procForEnd.Name)
                    : procForStart is not null
                        ? l10n.Get("diag.region_crosses_procedure_out", name, procForStart.Name)
                        : l10n.Get("diag.region_crosses_procedure_in", name, procForEnd!.Name);

                // The warning marks only the region's name on its opening line.
                items.Add(new Diagnostic
                {
                    Range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(
                        new Position(block.StartLine, block.NameStartColumn),
                        new Position(block.StartLine, block.NameEndColumn)),
                    Severity = DiagnosticSeverity.Warning,
                    Code = GpplConstants.SemanticCodes.RegionCrossesProcedure,
                    Source = GpplConstants.SemanticDiagnosticSource,
                    Message = message
                });
            }
        }

        return items;
    }

    private static GpplSymbol? FindProcedureCoveringLine(GpplSymbolTable table, int line)
        => table.FindProcedureAtPosition(new Position(line, 0));
}
