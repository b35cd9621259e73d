/*
 * Builds full-document semantic tokens for GPPL files from the cached ANTLR token stream and the
 * file's symbol table. Tokenize reads the cached analysis and calls TokenizeFromList, which first
 * maps every symbol's definition and reference start positions to a token type and modifier mask,
 * then classifies each lexer token in order and pushes the results to the builder. Identifiers are
 * coloured from that map when it has an entry; other tokens are classified by lexer token type
 * alone, and tokens with no mapping are not emitted. The integer constants are indices into the
 * legend arrays, so those arrays and constants must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Antlr4.Runtime;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Logging;
using IxraRix.GPPL.Server.Parsing;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Provides semantic highlighting for GPPL source files, built from the cached
/// token stream. Identifiers the parser resolved to a known <see cref="GpplSymbol"/>
/// get the symbol's kind and its declaration / readonly / defaultLibrary modifiers.
/// Only full-document requests are served.
/// </summary>
internal sealed class GpplSemanticTokensHandler : SemanticTokensHandlerBase
{
    private readonly ILogger<GpplSemanticTokensHandler> _logger;
    private readonly GpplParseTreeCache _cache;

    /// <summary>
    /// A new legend is created each time from the shared arrays, and the same legend feeds both
    /// registration and the tokens document, so indices pushed by TokenizeFromList mean the same
    /// thing to the client.
    /// </summary>
    private static SemanticTokensLegend CreateLegend() => new()
    {
        TokenTypes = new Container<SemanticTokenType>(TokenTypes),
        TokenModifiers = new Container<SemanticTokenModifier>(TokenModifiers),
    };

    public GpplSemanticTokensHandler(ILogger<GpplSemanticTokensHandler> logger, GpplParseTreeCache cache)
    {
        _logger = logger;
        _cache = cache;
    }

    protected override SemanticTokensRegistrationOptions CreateRegistrationOptions(
        SemanticTokensCapability capability,
        ClientCapabilities clientCapabilities) => new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            Legend = CreateLegend(),
            Full = new SemanticTokensCapabilityRequestFull { Delta = false },
            Range = false
        };

    protected override Task Tokenize(
        SemanticTokensBuilder builder,
        ITextDocumentIdentifierParams identifier,
        CancellationToken ct)
    {
        var uriString = identifier.TextDocument.Uri.ToString();
        var sw = Stopwatch.StartNew();
        // Cancellation is checked once before any work, then periodically inside TokenizeFromList.
        ct.ThrowIfCancellationRequested();

        var analysis = _cache.GetAnalysis(uriString);
        // A document with no cached analysis or no token list produces an empty token set rather
        // than an error.
        if (analysis is null)
        {
            return Task.CompletedTask;
        }

        var tokens = analysis.Snapshot.Tokens;
        if (tokens is null)
        {
            return Task.CompletedTask;
        }

        var count = TokenizeFromList(builder, tokens, analysis.SymbolTable, ct);

        sw.Stop();
        // The path is masked and the time formatted to two decimals before logging.
        _logger.LogInformation(
            "[perf] SemanticTokens uri={Uri} tokens={Tokens} time={Ms}ms",
            LogDataMasking.MaskPath(uriString),
            count,
            sw.Elapsed.TotalMilliseconds.ToString("F2"));
        return Task.CompletedTask;
    }

    protected override Task<SemanticTokensDocument> GetSemanticTokensDocument(
        ITextDocumentIdentifierParams @params,
        CancellationToken ct) =>
        Task.FromResult(new SemanticTokensDocument(CreateLegend()));

    /// <summary>
    /// Position in this array is the token type index the client decodes, so its order must match
    /// TVariable through TClass below.
    /// </summary>
    private static readonly SemanticTokenType[] TokenTypes =
    [
        SemanticTokenType.Variable,
        SemanticTokenType.Function,
        SemanticTokenType.Parameter,
        SemanticTokenType.Keyword,
        SemanticTokenType.String,
        SemanticTokenType.Number,
        SemanticTokenType.Comment,
        SemanticTokenType.Operator,
        SemanticTokenType.Namespace,
        SemanticTokenType.Class,
    ];

    /// <summary>
    /// Each modifier's position is its bit in the mask: Declaration is bit 0, Readonly bit 1,
    /// DefaultLibrary bit 2, Definition bit 3, boolean bit 4 and interrupt bit 5.
    /// </summary>
    private static readonly SemanticTokenModifier[] TokenModifiers =
    [
        SemanticTokenModifier.Declaration,
        SemanticTokenModifier.Readonly,
        SemanticTokenModifier.DefaultLibrary,
        SemanticTokenModifier.Definition,
        new SemanticTokenModifier("boolean"),
        new SemanticTokenModifier("interrupt"),
    ];

    private const int TVariable  = 0;
    private const int TFunction  = 1;
    private const int TParameter = 2;
    private const int TKeyword   = 3;
    private const int TString    = 4;
    private const int TNumber    = 5;
    private const int TComment   = 6;
    private const int TOperator  = 7;
    private const int TNamespace = 8;
    private const int TClass     = 9;

    /// <summary>
    /// Bit 0 (declaration) has no named constant; BuildSymbolLookup sets it directly as 1 on
    /// definition positions.
    /// </summary>
    private const int MReadonly       = 1 << 1; // bit 1 = readonly
    private const int MDefaultLibrary = 1 << 2; // bit 2 = defaultLibrary
    private const int MBoolean        = 1 << 4; // bit 4 = boolean
    private const int MInterrupt      = 1 << 5; // bit 5 = interrupt

    /// <summary>
    /// Produces semantic tokens directly from the cached ANTLR token stream.
    /// Resolved symbols are looked up by the start position of their
    /// declaration and references.
    /// </summary>
    private static int TokenizeFromList(
        SemanticTokensBuilder builder,
        IReadOnlyList<IToken> tokens,
        GpplSymbolTable? symbolTable,
        CancellationToken ct)
    {
        var symbolLookup = BuildSymbolLookup(symbolTable);
        // Results are collected first and pushed afterwards, so the builder only receives tokens
        // once the whole stream has been walked without cancellation.
        var emitted = new List<(int line, int col, int len, int type, int mods)>();

        // With mask 0x1FF (511), cancellation is checked every 512 tokens, on counts 512, 1024 and
        // so on, keeping the check off the per-token path.
        const int CancellationCheckMask = 0x1FF;
        int tokenCounter = 0;
        foreach (var token in tokens)
        {
            if (token.Type == TokenConstants.EOF)
            {
                break;
            }

            if ((++tokenCounter & CancellationCheckMask) == 0)
            {
                ct.ThrowIfCancellationRequested();
            }

            var mapping = ClassifyToken(token, symbolLookup);
            if (mapping is not null)
            {
                var (type, mods) = mapping.Value;
                // ANTLR lines are 1-based while LSP lines are 0-based, hence the minus one; ANTLR
                // columns are already 0-based.
                emitted.Add((token.Line - 1, token.Column, token.Text.Length, type, mods));
            }
        }

        foreach (var (line, col, len, type, mods) in emitted)
        {
            builder.Push(line, col, len, type, mods);
        }

        return emitted.Count;
    }

    /// <summary>
    /// Classifies one ANTLR token by its lexer token type into a
    /// <c>(TokenTypeIndex, ModifierBitmask)</c> pair, or returns <c>null</c>
    /// for tokens that are left to the TextMate grammar.
    /// </summary>
    private static (int type, int mods)? ClassifyToken(
        IToken token,
        Dictionary<(int Line, int Col), (int Type, int Mods)> symbolLookup)
    {
        switch (token.Type)
        {
            // The two identifier token types are first looked up by their 0-based start position
            // in the symbol table. If no symbol is found, a procedure name falls back to function and
            // an id to variable, with no modifiers.
            case GPPLLexer.Id:
            case GPPLLexer.ProcedureName:
            {
                var key = (token.Line - 1, token.Column);
                if (symbolLookup.TryGetValue(key, out var resolved))
                {
                    return resolved;
                }
                var typeFallback = token.Type == GPPLLexer.ProcedureName ? TFunction : TVariable;
                return (typeFallback, 0);
            }
            case GPPLLexer.Comment:
                return (TComment, 0);
            case GPPLLexer.String:
            case GPPLLexer.Char:
                return (TString, 0);
            case GPPLLexer.Pi:
            case GPPLLexer.Integer:
            case GPPLLexer.Numeric:
                return (TNumber, 0);

            // Boolean constants are shown as built-in read-only variables, giving mask 2 | 4 | 16
            // = 22.
            case GPPLLexer.BooleanConstant:
                return (TVariable, MReadonly | MDefaultLibrary | MBoolean);

            // Range patterns like this one depend on the generated lexer numbering the named
            // tokens contiguously between the two bounds.
            case >= GPPLLexer.NumericType and <= GPPLLexer.LogicalType:
                return (TClass, 0);

            case GPPLLexer.GlobalScope:
            case GPPLLexer.LocalScope:
                return (TNamespace, 0);

            // Tokens in this range carry the interrupt modifier (bit 5, value 32) on top of the
            // keyword type.
            case >= GPPLLexer.Return and <= GPPLLexer.Break:
                return (TKeyword, MInterrupt);

            case GPPLLexer.Inc:
            case >= GPPLLexer.If and <= GPPLLexer.Endw:
            case GPPLLexer.Endp:
                return (TKeyword, 0);

            case GPPLLexer.Call:
                return (TFunction, 0);

            case >= GPPLLexer.Active and <= GPPLLexer.Odd:
            case GPPLLexer.Trace:
            case >= GPPLLexer.Print and <= GPPLLexer.Col:
                return (TKeyword, 0);

            case >= GPPLLexer.Abs and <= GPPLLexer.Torad:
                return (TFunction, 0);

            case >= GPPLLexer.Date and <= GPPLLexer.Upper:
                return (TFunction, 0);

            case >= GPPLLexer.Plus and <= GPPLLexer.AssignmentOperator:
                return (TOperator, 0);

            case >= GPPLLexer.Equal and <= GPPLLexer.GreaterOrEqual:
                return (TOperator, 0);

            case GPPLLexer.Not:
                return (TOperator, 0);

            case >= GPPLLexer.Eq and <= GPPLLexer.Ge:
            case GPPLLexer.NotWord:
            case GPPLLexer.And:
            case GPPLLexer.Or:
                return (TKeyword, 0);

            default:
                // A null result leaves the token unemitted, so the editor's own grammar colours
                // it.
                return null;
        }
    }

    /// <summary>
    /// Keys are the 0-based start line and character of each LSP range; end positions are not used,
    /// so only a token starting exactly there matches.
    /// </summary>
    private static Dictionary<(int Line, int Col), (int Type, int Mods)> BuildSymbolLookup(GpplSymbolTable? symbolTable)
    {
        var lookup = new Dictionary<(int Line, int Col), (int Type, int Mods)>();
        if (symbolTable is null)
        {
            return lookup;
        }

        foreach (var symbol in symbolTable.AllSymbols)
        {
            var (t, m) = ClassifySymbol(symbol);

            var def = symbol.DefinitionRange;
            var defKey = (def.Start.Line, def.Start.Character);
            // Setting bit 0 marks the definition site as a declaration; for example, a ReadOnly
            // variable definition gets type 0 and mask 2 | 4 | 1 = 7.
            lookup[defKey] = (t, m | 1); // Declaration

            foreach (var reference in symbol.References)
            {
                var refRange = reference.Range;
                var refKey = (refRange.Start.Line, refRange.Start.Character);
                // Indexer assignment overwrites, so a reference starting at the definition's
                // position replaces that entry without the declaration bit, and a later symbol at
                // the same position replaces an earlier one.
                lookup[refKey] = (t, m);
            }
        }

        return lookup;
    }

    private static (int type, int mods) ClassifySymbol(GpplSymbol symbol)
    {
        var mods = 0;
        // System symbols get only readonly, while ReadOnly symbols also get defaultLibrary; a
        // symbol with both flags ends with mask 6.
        if (symbol.Modifiers.HasFlag(GpplSymbolModifiers.System))
        {
            mods |= MReadonly;
        }
        if (symbol.Modifiers.HasFlag(GpplSymbolModifiers.ReadOnly))
        {
            mods |= MReadonly | MDefaultLibrary;
        }

        // Any kind other than procedure or parameter is coloured as a variable.
        var type = symbol.Kind switch
        {
            GpplSymbolKind.Procedure => TFunction,
            GpplSymbolKind.Parameter => TParameter,
            GpplSymbolKind.Variable => TVariable,
            _ => TVariable
        };

        return (type, mods);
    }
}
