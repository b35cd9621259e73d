/*
 * Walks a GPPL parse tree once to build a symbol table. During the walk it registers procedures,
 * parameters and declared variables in a case-insensitive name index, and records identifier uses
 * and assignments without resolving them. Build then resolves those uses against the finished
 * index, so a use may appear before its declaration in the text. Names found nowhere else are
 * registered lazily from the system catalog or the VMID dictionary. Assignment types are checked
 * next, and file-wide diagnostics such as a missing init procedure come last. None of the
 * collections is cleared, so one instance serves one tree.
 */
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Pro;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Parsing;

internal sealed class GpplSymbolTableBuilder : GPPLBaseVisitor<object?> {

    /// <summary>
    /// Every symbol keyed by name. One name can hold several entries, such as a global, locals in
    /// different procedures, or a procedure and a variable.
    /// </summary>
    private readonly Dictionary<string, List<GpplSymbol>> _byName =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The same symbols in registration order; EmitDeferredDiagnostics scans this list for
    /// procedures.
    /// </summary>
    private readonly List<GpplSymbol> _allSymbols = [];

    private readonly List<Diagnostic> _diagnostics = [];

    /// <summary>
    /// Each identifier use with the procedure it appeared in (null at top level). These are
    /// resolved only after the full visit.
    /// </summary>
    private readonly List<(string Name, Range Range, string? Procedure)> _pendingReferences = [];

    /// <summary>
    /// Semantic tokens for type and scope keywords, which are not symbols themselves.
    /// </summary>
    private readonly List<GpplExtraToken> _extraTokens = [];

    /// <summary>
    /// Every name that resolved to nothing, recorded even when its diagnostic is later suppressed
    /// as a cross-file symbol.
    /// </summary>
    private readonly List<GpplUnresolvedReference> _unresolvedReferences = [];

    private readonly GpplSystemCatalog _catalog;

    private readonly L10n _l10n;

    private readonly List<(IToken Token, string Name)> _globalsOutsideInit = [];

    /// <summary>
    /// VMID entries by GPP name. For duplicates the first entry wins, and system names are left
    /// out.
    /// </summary>
    private readonly Dictionary<string, GpplVmidVariable> _vmidLookup =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly IReadOnlyList<GpplVmidVariable>? _vmidVariables;

    /// <summary>
    /// Assignments paired with their procedure, type-checked only after references and lazily added
    /// symbols are in the index.
    /// </summary>
    private readonly List<(GPPLParser.AssignmentContext Ctx, string? Procedure)> _deferredAssignments = [];

    /// <summary>
    /// Set while a procedure body is visited and reset to null afterwards. It gives local
    /// declarations and recorded uses their owning procedure.
    /// </summary>
    private string? _currentProcedure;

    /// <summary>
    /// Anchor for the missing-init warning.
    /// </summary>
    private IToken? _firstProcedureNameToken;

    private bool _hasIncDirectives;

    private readonly GpplBuiltinFunctionCatalog? _builtins;

    private readonly IProFeatureProvider? _proFeatures;

    private readonly DocumentUri? _documentUri;

    /// <summary>
    /// True only when a pro provider that handles multiple files and a document URI are both
    /// present.
    /// </summary>
    private bool _proSuppressUndeclared;

    public GpplSymbolTableBuilder(
        GpplSystemCatalog catalog,
        L10n? l10n = null,
        IReadOnlyList<GpplVmidVariable>? vmidVariables = null,
        GpplBuiltinFunctionCatalog? builtins = null,
        IProFeatureProvider? proFeatures = null,
        DocumentUri? documentUri = null) {
        _catalog = catalog;
        _l10n = l10n ?? L10n.Load(null);
        _vmidVariables = vmidVariables;
        _builtins = builtins;
        _proFeatures = proFeatures;
        _documentUri = documentUri;
    }

    public GpplSymbolTable Build(GPPLParser.PostContext tree) {
        RegisterVmidVariables();
        // Any include directive turns undeclared-identifier warnings into hints.
        _hasIncDirectives = tree.including().Length > 0;
        _proSuppressUndeclared = _proFeatures is not null && _documentUri is not null
            && _proFeatures.CanHandleMultiFile;
        // The order of these steps matters. VMID lookup must be filled before resolution. Type
        // checking runs after resolution so that lazily registered system and VMID variables
        // already carry their types. Deferred diagnostics need every procedure registered.
        Visit(tree);
        ResolvePendingReferences();
        CheckAssignmentTypes();
        EmitDeferredDiagnostics();
        return new GpplSymbolTable(_byName, _allSymbols, _diagnostics, _extraTokens, _vmidLookup,
            _unresolvedReferences);
    }


    /// <summary>
    /// Registers the procedure and its parameters, then visits only the body expressions with
    /// _currentProcedure set. Because the header is not visited, parameter names never become
    /// recorded uses.
    /// </summary>
    public override object? VisitProcedureDefinition(GPPLParser.ProcedureDefinitionContext ctx) {
        var nameDecl = ctx.procedureDeclaration()?.procedureNameDeclaration();
        var procToken = nameDecl?.ProcedureName()?.Symbol;
        if (procToken is not null) {
            var procName = procToken.Text;
            // Only the first procedure in the file is kept.
            _firstProcedureNameToken ??= procToken;
            _currentProcedure = procName;

            Range? endRange = null;
            var endp = ctx.endProcedureDeclaration()?.Endp();
            if (endp is not null) {
                endRange = TokenToRange(endp.Symbol);
            }

            // The procedure's documentation is the comment trailing its declaration line.
            string? doc = ExtractTrailingDoc(ctx.procedureDeclaration()?.endOfLine());

            Range? fullRange = null;
            var pStart = ctx.Start;
            var pStop = ctx.Stop;
            if (pStart is not null && pStop is not null)
                fullRange = new Range(pStart.Line - 1, pStart.Column, pStop.Line - 1,
                    pStop.Column + pStop.Text.Length);

            RegisterSymbol(new GpplSymbol {
                Name = procName,
                Kind = GpplSymbolKind.Procedure,
                Type = GpplType.Unknown,
                Scope = new GpplScope(GpplScopeKind.Global),
                DefinitionRange = TokenToRange(procToken),
                FullRange = fullRange,
                EndRange = endRange,
                Documentation = doc
            });


            var argsDecl = ctx.procedureDeclaration()?.procedureArgumentsDeclaration();
            if (argsDecl is not null) {
                foreach (var arg in argsDecl.argumentDeclaration()) {
                    var argType = ParseType(arg.variableType());


                    // Records the type keyword so it can be highlighted as a type.
                    var vType = arg.variableType();
                    if (vType is not null) {
                        var typeToken = vType.NumericType() ?? vType.IntegerType()
                            ?? vType.StringType() ?? vType.LogicalType();
                        var typeSymbol = typeToken?.Symbol;
                        if (typeSymbol is not null) {
                            _extraTokens.Add(new GpplExtraToken(
                                TokenToRange(typeSymbol),
                                typeSymbol.Text.Length,
                                GpplExtraTokenKind.Type));
                        }
                    }

                    var argIdToken = ExtractIdToken(arg.identifier());
                    if (argIdToken is not null) {
                        // Parameters are registered directly, without the system-name,
                        // redeclaration and shadowing checks that variable declarations go
                        // through.
                        RegisterSymbol(new GpplSymbol {
                            Name = argIdToken.Text,
                            Kind = GpplSymbolKind.Parameter,
                            Type = argType,
                            Scope = new GpplScope(GpplScopeKind.Local, procName),
                            DefinitionRange = TokenToRange(argIdToken)
                        });
                    }
                }
            }
        }


        foreach (var expr in ctx.expression()) {
            Visit(expr);
        }

        _currentProcedure = null;
        return null;
    }

    public override object? VisitVariableDeclaration(GPPLParser.VariableDeclarationContext ctx) {
        var scopeCtx = ctx.scope();
        var scopeSourceToken = scopeCtx?.GlobalScope() ?? scopeCtx?.LocalScope();
        // Without a scope keyword the variable is local. A local declared outside any procedure
        // gets a null owning procedure.
        var forceGlobal = scopeCtx?.GlobalScope() is not null;
        var scopeKind = forceGlobal ? GpplScopeKind.Global : GpplScopeKind.Local;

        if (scopeSourceToken is not null) {
            var sToken = scopeSourceToken.Symbol;
            _extraTokens.Add(new GpplExtraToken(
                TokenToRange(sToken),
                sToken.Text.Length,
                GpplExtraTokenKind.Namespace));
        }

        var varType = ParseType(ctx.variableType());
        var varDoc = ExtractTrailingDoc(ctx.endOfLine());

        // Repeats the type-keyword token step from VisitProcedureDefinition.
        var vTypeCtx = ctx.variableType();
        if (vTypeCtx is not null) {
            var typeToken = vTypeCtx.NumericType() ?? vTypeCtx.IntegerType()
                ?? vTypeCtx.StringType() ?? vTypeCtx.LogicalType();
            var typeSymbol = typeToken?.Symbol;
            if (typeSymbol is not null) {
                _extraTokens.Add(new GpplExtraToken(
                    TokenToRange(typeSymbol),
                    typeSymbol.Text.Length,
                    GpplExtraTokenKind.Type));
            }
        }

        // A declaration may list several identifiers; each is checked and registered on its own.
        foreach (var idCtx in ctx.identifier()) {
            var idToken = ExtractIdToken(idCtx);
            if (idToken is null) continue;

            var name = idToken.Text;

            // System names are rejected with an error and never registered, so later uses resolve
            // to the catalog entry.
            if (_catalog.IsSystemName(name)) {
                AddDiagnostic(idToken, _l10n.Get("diag.cannot_redeclare_system", name),
                    severity: DiagnosticSeverity.Error,
                    code: GpplConstants.SemanticCodes.CannotRedeclareSystemVariable);
                continue;
            }

            var scope = new GpplScope(scopeKind, scopeKind == GpplScopeKind.Local ? _currentProcedure : null);

            // A redeclared name is not registered, so the first declaration receives all later
            // references.
            if (CheckRedeclaration(name, scope, idToken)) continue;

            // Shadowing is checked only against globals registered earlier in the text. A global
            // declared further down raises no warning here.
            if (scopeKind == GpplScopeKind.Local) {
                CheckShadowing(name, idToken);
            }

            if (scopeKind == GpplScopeKind.Global) {
                // Top-level globals (no current procedure) count as outside init too.
                if (_currentProcedure is null || !IsInitProcedure(_currentProcedure)) {
                    _globalsOutsideInit.Add((idToken, name));
                }
            }

            RegisterSymbol(new GpplSymbol {
                Name = name,
                Kind = GpplSymbolKind.Variable,
                Type = varType,
                Scope = scope,
                DefinitionRange = TokenToRange(idToken),
                Documentation = varDoc
            });
        }

        return null;
    }

    public override object? VisitAssignment(GPPLParser.AssignmentContext ctx) {
        // Records the assignment for later type checking. The base visit still runs so identifiers
        // on both sides become recorded uses.
        _deferredAssignments.Add((ctx, _currentProcedure));
        return base.VisitAssignment(ctx);
    }

    /// <summary>
    /// Records each non-declaring identifier as a pending use, except a builtin in call position.
    /// </summary>
    public override object? VisitId(GPPLParser.IdContext ctx) {
        if (IsDefinitionSite(ctx)) return null;

        var idNode = ctx.Id();
        if (idNode is null) return null;

        var token = idNode.Symbol;

        // Builtins used as calls are not variable references; parenless
        // builtins are always treated as calls.
        var builtin = _builtins?.Find(token.Text);
        if (builtin is not null && (
                ctx.Parent is GPPLParser.SpecialFunctionCallContext
                || IsCallInComparisonOperand(ctx)
                || builtin.Parenless)) return null;

        var range = TokenToRange(token);
        _pendingReferences.Add((token.Text, range, _currentProcedure));

        return null;
    }

    // The id sits one rule below the comparison operand, which carries the
    // opening parenthesis of the call form.
    private static bool IsCallInComparisonOperand(GPPLParser.IdContext ctx) {
        return ctx.Parent?.Parent is GPPLParser.ComparisonOperandContext compOp
               && compOp.leftParenthesis() is not null;
    }

    /// <summary>
    /// Records the called name, whether it is written as a procedure-name token or a plain id, then
    /// visits only the arguments. The name node does not pass through VisitId, so it is recorded
    /// once.
    /// </summary>
    public override object? VisitProcedureCall(GPPLParser.ProcedureCallContext ctx) {
        var nameDecl = ctx.procedureNameDeclaration();
        var nameNode = nameDecl?.ProcedureName() ?? nameDecl?.id()?.Id();
        if (nameNode is not null) {
            var token = nameNode.Symbol;
            var name = token.Text;
            var range = TokenToRange(token);
            _pendingReferences.Add((name, range, _currentProcedure));
        }

        var args = ctx.procedureArguments();
        if (args is not null) {
            Visit(args);
        }

        return null;
    }

    /// <summary>
    /// Warns where the declared type of the assigned variable and the resolved type of the right
    /// side do not fit. Any Unknown type on either side skips the check.
    /// </summary>
    private void CheckAssignmentTypes() {
        var resolver = new GpplExpressionTypeResolver(LookupVariableType);

        foreach (var (ctx, procedure) in _deferredAssignments) {
            var leftCtx = ctx.leftPartOfAssignment();
            // Array targets also pass, since ExtractIdToken returns the array's base name.
            if (leftCtx?.identifier() is null) continue;

            var lhsToken = ExtractIdToken(leftCtx.identifier());
            if (lhsToken is null) continue;

            var declaredType = LookupVariableType(lhsToken.Text, procedure);
            if (declaredType == GpplType.Unknown) continue;

            var rhsCtx = ctx.rightPartOfAssignment();
            if (rhsCtx is null) continue;

            var resultType = resolver.Resolve(rhsCtx, procedure);
            if (resultType == GpplType.Unknown) continue;
            if (IsTypeCompatible(declaredType, resultType, rhsCtx)) continue;

            // Enum names are lowercased for the message, so Integer becomes "integer".
            var lhsName = declaredType.ToString().ToLowerInvariant();
            var rhsName = resultType.ToString().ToLowerInvariant();
            _diagnostics.Add(new Diagnostic {
                Range = TokenToRange(lhsToken),
                Severity = DiagnosticSeverity.Warning,
                Source = GpplConstants.SemanticDiagnosticSource,
                Message = _l10n.Get("diag.type_mismatch", lhsName, rhsName, lhsToken.Text),
                Code = GpplConstants.SemanticCodes.TypeMismatch
            });
        }
    }

    /// <summary>
    /// A local in the given procedure is returned as soon as it is found. Otherwise the last global
    /// candidate in registration order is used. Procedure entries are skipped.
    /// </summary>
    private GpplType LookupVariableType(string name, string? procedure) {
        if (!_byName.TryGetValue(name, out var candidates)) return GpplType.Unknown;

        GpplSymbol? globalFallback = null;
        foreach (var c in candidates) {
            if (c.Kind == GpplSymbolKind.Procedure) continue;
            if (procedure is not null && c.Scope.Kind == GpplScopeKind.Local
                && string.Equals(c.Scope.OwningProcedure, procedure,
                    StringComparison.OrdinalIgnoreCase)) {
                return c.Type;
            }
            if (c.Scope.Kind == GpplScopeKind.Global) {
                globalFallback = c;
            }
        }

        return globalFallback?.Type ?? GpplType.Unknown;
    }

    /// <summary>
    /// Worked cases: Numeric from Integer and Integer from Numeric both pass. Any pairing with
    /// String and a different type fails. Logical from Integer passes only for a bare 0 or 1, so
    /// "flag = 1" is accepted and "flag = 2" warns.
    /// </summary>
    private static bool IsTypeCompatible(
        GpplType lhs, GpplType rhs, GPPLParser.RightPartOfAssignmentContext rhsCtx) {
        if (lhs == rhs) return true;
        if (lhs == GpplType.Unknown || rhs == GpplType.Unknown) return true;

        if (lhs == GpplType.String || rhs == GpplType.String) return false;

        // A logical accepts another logical, or a literal integer 0 or 1.
        return lhs != GpplType.Logical
            || rhs == GpplType.Logical
            || (rhs == GpplType.Integer && IsZeroOrOneLiteral(rhsCtx));
    }

    private static bool IsZeroOrOneLiteral(GPPLParser.RightPartOfAssignmentContext? ctx) {
        if (ctx?.mathExpression() is null) return false;
        return IsZeroOrOneLiteral(ctx.mathExpression());
    }

    /// <summary>
    /// Descends through expressions that wrap exactly one inner expression and accepts only the
    /// literal texts "0" or "1". For example, "01" and "-0" are both rejected.
    /// </summary>
    private static bool IsZeroOrOneLiteral(GPPLParser.MathExpressionContext? ctx) {
        if (ctx is null) return false;
        // A unary minus means it is no longer a bare 0/1 literal.
        if (ctx.Minus() is not null) return false;
        var inner = ctx.mathExpression();
        if (inner.Length == 1) return IsZeroOrOneLiteral(inner[0]);
        var numbers = ctx.numbers();
        if (numbers is null) return false;
        var intNode = numbers.Integer();
        if (intNode is null) return false;
        var text = intNode.GetText();
        return text == "0" || text == "1";
    }

    /// <summary>
    /// Fills the VMID lookup before the visit. A null or empty list leaves it empty.
    /// </summary>
    private void RegisterVmidVariables() {
        if (_vmidVariables is not { Count: > 0 }) return;

        foreach (var v in _vmidVariables) {
            if (_vmidLookup.ContainsKey(v.GppName)) continue;
            if (_catalog.IsSystemName(v.GppName)) continue;
            _vmidLookup[v.GppName] = v;
        }
    }

    /// <summary>
    /// A VMID variable becomes a global symbol only at its first unresolved use, with that use's
    /// range as its definition range. Later uses then find it in the index.
    /// </summary>
    private bool TryRegisterVmidSymbol(string name, Range range) {
        if (!_vmidLookup.TryGetValue(name, out var vmid)) return false;

        var doc = BuildVmidDocumentation(vmid);
        RegisterSymbol(new GpplSymbol {
            Name = vmid.GppName,
            Kind = GpplSymbolKind.Variable,
            Type = vmid.Type,
            Scope = new GpplScope(GpplScopeKind.Global),
            DefinitionRange = range,
            Modifiers = GpplSymbolModifiers.Vmid,
            Documentation = doc
        });
        return true;
    }

    /// <summary>
    /// For example, GuiName "Speed" and Description "Feed rate" give "Speed — Feed rate". A
    /// description equal to the GuiName appears once, and with neither present the result is null.
    /// </summary>
    private static string? BuildVmidDocumentation(GpplVmidVariable v) {
        var parts = new List<string>(2);
        if (!string.IsNullOrWhiteSpace(v.GuiName)) parts.Add(v.GuiName);
        if (!string.IsNullOrWhiteSpace(v.Description)
            && v.Description != v.GuiName) parts.Add(v.Description);
        return parts.Count > 0 ? string.Join(" — ", parts) : null;
    }

    /// <summary>
    /// Returns the VMID entry for the given GPP variable name, or
    /// <c>null</c> if the name is not in the registered VMID dictionary.
    /// </summary>
    internal GpplVmidVariable? FindVmidVariable(string name)
        => _vmidLookup.TryGetValue(name, out var v) ? v : null;

    /// <summary>
    /// Catalog variables are tried before catalog procedures and are marked read-only. As with VMID
    /// entries, the first use becomes the definition range.
    /// </summary>
    private bool TryRegisterSystemSymbol(string name, Range range) {
        var variable = _catalog.FindVariable(name);
        if (variable is not null) {
            RegisterSymbol(new GpplSymbol {
                Name = variable.Name,
                Kind = GpplSymbolKind.Variable,
                Type = variable.Type,
                Scope = new GpplScope(GpplScopeKind.Global),
                DefinitionRange = range,
                Modifiers = GpplSymbolModifiers.System | GpplSymbolModifiers.ReadOnly
            });
            return true;
        }

        var procedure = _catalog.FindProcedure(name);
        if (procedure is not null) {
            RegisterSymbol(new GpplSymbol {
                Name = procedure.Name,
                Kind = GpplSymbolKind.Procedure,
                Type = GpplType.Unknown,
                Scope = new GpplScope(GpplScopeKind.Global),
                DefinitionRange = range,
                Modifiers = GpplSymbolModifiers.System
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Strips all leading semicolons and surrounding whitespace. For example, "  ;; Feed rate "
    /// becomes "Feed rate", and a comment of only semicolons yields null.
    /// </summary>
    private static string? ExtractTrailingDoc(GPPLParser.EndOfLineContext? eol) {
        var commentNode = eol?.Comment();
        if (commentNode is null) return null;

        var raw = commentNode.GetText().AsSpan().TrimStart();
        while (!raw.IsEmpty && raw[0] == ';') {
            raw = raw[1..].TrimStart();
        }

        var text = raw.TrimEnd().ToString();
        return text.Length > 0 ? text : null;
    }

    private static IToken? ExtractIdToken(GPPLParser.IdentifierContext? ctx) {
        if (ctx is null) return null;

        var idCtx = ctx.id();
        if (idCtx is not null) return idCtx.Id()?.Symbol;

        var arrayCtx = ctx.array();
        if (arrayCtx is not null) return arrayCtx.id()?.Id()?.Symbol;

        return null;
    }

    private static GpplType ParseType(GPPLParser.VariableTypeContext? ctx) {
        if (ctx is null) return GpplType.Unknown;
        if (ctx.NumericType() is not null) return GpplType.Numeric;
        if (ctx.IntegerType() is not null) return GpplType.Integer;
        if (ctx.StringType() is not null) return GpplType.String;
        if (ctx.LogicalType() is not null) return GpplType.Logical;
        return GpplType.Unknown;
    }

    private static Range TokenToRange(IToken token) =>
        new(token.Line - 1, token.Column,
            token.Line - 1, token.Column + token.Text.Length);

    private void RegisterSymbol(GpplSymbol symbol) {
        if (!_byName.TryGetValue(symbol.Name, out var list)) {
            list = [];
            _byName[symbol.Name] = list;
        }
        list.Add(symbol);
        _allSymbols.Add(symbol);
    }

    /// <summary>
    /// Climbs at most four parents. An id nested deeper inside a declaration is treated as a use.
    /// </summary>
    private static bool IsDefinitionSite(GPPLParser.IdContext ctx) {
        IParseTree? node = ctx.Parent;
        for (var i = 0; i < 4 && node is not null; i++) {
            if (node is GPPLParser.VariableDeclarationContext
                or GPPLParser.ArgumentDeclarationContext
                or GPPLParser.ProcedureNameDeclarationContext) {
                return true;
            }
            node = node.Parent;
        }
        return false;
    }

    /// <summary>
    /// Returns true at the first conflict: global against global, or two locals in the same
    /// procedure. Procedure entries are ignored, so a variable may share a procedure's name. A
    /// local against a global is left to CheckShadowing.
    /// </summary>
    private bool CheckRedeclaration(string name, GpplScope scope, IToken token) {
        if (!_byName.TryGetValue(name, out var existing)) return false;

        foreach (var sym in existing) {
            if (sym.Kind == GpplSymbolKind.Procedure) continue;
            if (sym.Scope.Kind == GpplScopeKind.Global && scope.Kind == GpplScopeKind.Global) {
                AddDiagnostic(token, _l10n.Get("diag.global_already_declared", name),
                    severity: DiagnosticSeverity.Warning,
                    code: GpplConstants.SemanticCodes.GlobalVariableAlreadyDeclared);
                return true;
            }
            if (sym.Scope.Kind == GpplScopeKind.Local
                && scope.Kind == GpplScopeKind.Local
                && string.Equals(sym.Scope.OwningProcedure, scope.OwningProcedure,
                    StringComparison.OrdinalIgnoreCase)) {
                AddDiagnostic(token, _l10n.Get("diag.variable_already_in_scope", name),
                    severity: DiagnosticSeverity.Warning,
                    code: GpplConstants.SemanticCodes.VariableAlreadyDeclaredInScope);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses are resolved in the order they were recorded. An unknown name tries the catalog, then
    /// VMID, then is reported. For a catalog or VMID name, the first use becomes the definition and
    /// is not added as a reference.
    /// </summary>
    private void ResolvePendingReferences() {
        foreach (var (name, range, procedure) in _pendingReferences) {
            if (!_byName.TryGetValue(name, out var candidates)) {
                if (TryRegisterSystemSymbol(name, range)) continue;
                if (TryRegisterVmidSymbol(name, range)) continue;
                _unresolvedReferences.Add(new GpplUnresolvedReference(name, range));
                // The name is still listed as unresolved even when its warning is suppressed.
                if (_proSuppressUndeclared && _proFeatures!.IsKnownCrossFileSymbol(_documentUri, name))
                    continue;
                var severity = _hasIncDirectives ? DiagnosticSeverity.Hint : DiagnosticSeverity.Warning;
                var messageKey = _hasIncDirectives ? "diag.undeclared_identifier_maybe_inc" : "diag.undeclared_identifier";
                _diagnostics.Add(new Diagnostic {
                    Range = range,
                    Severity = severity,
                    Source = GpplConstants.SemanticDiagnosticSource,
                    Message = _l10n.Get(messageKey, name),
                    Code = GpplConstants.SemanticCodes.UndeclaredIdentifier,
                });
                continue;
            }

            // If candidates exist but none is visible, such as a local of another procedure, the
            // use gets no reference and no diagnostic.
            var visible = FindVisibleSymbol(candidates, procedure);
            if (visible is not null) {
                visible.References.Add(new GpplSymbolReference(range));
            }
        }
    }

    /// <summary>
    /// A local of the given procedure wins. Otherwise the last global candidate is returned, and
    /// unlike LookupVariableType, procedure entries count as globals here.
    /// </summary>
    private static GpplSymbol? FindVisibleSymbol(List<GpplSymbol> candidates, string? procedure) {
        GpplSymbol? globalFallback = null;

        foreach (var c in candidates) {
            if (c.Scope.Kind == GpplScopeKind.Local && procedure is not null
                && string.Equals(c.Scope.OwningProcedure, procedure,
                    StringComparison.OrdinalIgnoreCase)) {
                return c;
            }
            if (c.Scope.Kind == GpplScopeKind.Global) {
                globalFallback = c;
            }
        }

        return globalFallback;
    }

    /// <summary>
    /// At most one warning per declaration. Catalog globals and procedures do not trigger it.
    /// </summary>
    private void CheckShadowing(string name, IToken token) {
        if (!_byName.TryGetValue(name, out var candidates)) return;

        foreach (var sym in candidates) {
            if (sym.Kind != GpplSymbolKind.Procedure
                && sym.Scope.Kind == GpplScopeKind.Global
                && !sym.Modifiers.HasFlag(GpplSymbolModifiers.System)) {
                AddDiagnostic(token, _l10n.Get("diag.local_shadows_global", name),
                    severity: DiagnosticSeverity.Warning,
                    code: GpplConstants.SemanticCodes.LocalShadowsGlobal);
                return;
            }
        }
    }

    private void EmitDeferredDiagnostics() {
        var hasInitProcedure = _allSymbols.Exists(s =>
            s.Kind == GpplSymbolKind.Procedure && IsInitProcedure(s.Name));

        var hasAnyProcedure = _allSymbols.Exists(s => s.Kind == GpplSymbolKind.Procedure);

        // A file with no procedures at all gets no missing-init warning.
        if (!hasInitProcedure && hasAnyProcedure && _firstProcedureNameToken is not null) {
            AddDiagnostic(_firstProcedureNameToken,
                _l10n.Get("diag.missing_init_procedure"),
                severity: DiagnosticSeverity.Warning,
                code: GpplConstants.SemanticCodes.MissingInitProcedure);
        }

        // Out-of-init globals are reported only when an init procedure exists.
        if (hasInitProcedure) {
            foreach (var (token, varName) in _globalsOutsideInit) {
                AddDiagnostic(token,
                    _l10n.Get("diag.global_outside_init", varName),
                    severity: DiagnosticSeverity.Information,
                    code: GpplConstants.SemanticCodes.GlobalOutsideInit);
            }
        }
    }

    private static bool IsInitProcedure(string name) =>
        name.Equals("@init_post", StringComparison.OrdinalIgnoreCase)
        || name.Equals("@init_inc", StringComparison.OrdinalIgnoreCase);

    private void AddDiagnostic(IToken token, string message, DiagnosticSeverity severity = DiagnosticSeverity.Warning, string? code = null) {
        var diagnostic = new Diagnostic {
            Range = TokenToRange(token),
            Severity = severity,
            Source = GpplConstants.SemanticDiagnosticSource,
            Message = message,
        };
        // The code is attached through a record copy only when one is supplied.
        if (code is not null) diagnostic = diagnostic with { Code = code };
        _diagnostics.Add(diagnostic);
    }
}
