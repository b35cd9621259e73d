/*
 * Computes the value type of an assignment's right-hand side by walking its parse tree. Resolve
 * records the enclosing procedure, and the visit then dispatches on whichever expression
 * alternative is present. Math expressions recurse through their operands, while identifiers and
 * special function calls go to the lookupVariable callback with the stored procedure name.
 * Anything unmatched yields Unknown.
 */
namespace IxraRix.GPPL.Server.Parsing;

using Antlr4.Runtime.Tree;

/// <summary>
/// Resolves the <see cref="GpplType"/> of the `rightPartOfAssignment` grammar rule — the
/// context-free type rule (two `Integer` operands → `Integer`, division or any other mix → `Numeric`).
/// Variable references resolve through an injected callback so the symbol-table lookup stays decoupled from the parse.
/// </summary>
internal sealed class GpplExpressionTypeResolver(Func<string, string?, GpplType> lookupVariable)
    : GPPLBaseVisitor<GpplType>
{
    /// <summary>
    /// Set at the start of each Resolve and read by every variable lookup during that visit.
    /// </summary>
    private string? _currentProcedure;

    /// <summary>
    /// Returned for any node kind that has no override here.
    /// </summary>
    protected override GpplType DefaultResult => GpplType.Unknown;

    public GpplType Resolve(GPPLParser.RightPartOfAssignmentContext? ctx, string? procedure)
    {
        _currentProcedure = procedure;
        return ctx is not null ? Visit(ctx) : GpplType.Unknown;
    }

    public override GpplType VisitRightPartOfAssignment(GPPLParser.RightPartOfAssignmentContext ctx)
    {
        if (ctx.mathExpression() is { } math)
        {
            return Visit(math);
        }

        if (ctx.stringExpression() is { } s)
        {
            return Visit(s);
        }

        if (ctx.logicalExpression() is { } l)
        {
            return Visit(l);
        }

        if (ctx.specialFunctionCall() is { } sfc)
        {
            return Visit(sfc);
        }

        return GpplType.Unknown;
    }

    public override GpplType VisitMathExpression(GPPLParser.MathExpressionContext ctx)
    {
        var subs = ctx.mathExpression();
        if (subs.Length == 2)
        {
            var left = Visit(subs[0]);
            var right = Visit(subs[1]);
            // Divide forces Numeric even for two Integer operands, as in 7/2. Otherwise Integer
            // with Integer stays Integer, and any other pair, Unknown included, becomes Numeric.
            return ctx.Divide() is not null ? GpplType.Numeric : PromoteNumeric(left, right);
        }

        // A single sub-expression's type passes through unchanged.
        if (subs.Length == 1)
        {
            return Visit(subs[0]);
        }

        if (ctx.numbers() is { } num)
        {
            return ResolveNumbers(num);
        }

        if (ctx.numericFunction() is not null)
        {
            return GpplType.Numeric;
        }

        if (ctx.identifier() is { } id)
        {
            return ResolveIdentifier(id);
        }

        return GpplType.Unknown;
    }

    public override GpplType VisitStringExpression(GPPLParser.StringExpressionContext ctx) => GpplType.String;

    public override GpplType VisitLogicalExpression(GPPLParser.LogicalExpressionContext ctx) => GpplType.Logical;

    public override GpplType VisitSpecialFunctionCall(GPPLParser.SpecialFunctionCallContext ctx)
    {
        // The call's id is looked up as if it were a variable name.
        if (ctx.id()?.Id() is { } terminal)
        {
            var name = terminal.GetText();
            return lookupVariable(name, _currentProcedure);
        }

        return GpplType.Unknown;
    }

    /// <summary>
    /// A literal is Integer only when an Integer token matched.
    /// </summary>
    private static GpplType ResolveNumbers(GPPLParser.NumbersContext ctx) =>
        ctx.Integer() is not null ? GpplType.Integer : GpplType.Numeric;

    private GpplType ResolveIdentifier(GPPLParser.IdentifierContext ctx)
    {
        string? name = null;
        // An array element takes its array's looked-up type; with neither form present, the result
        // is Unknown.
        if (ctx.id()?.Id() is { } directId)
        {
            name = directId.GetText();
        }
        else if (ctx.array()?.id()?.Id() is { } arrId)
        {
            name = arrId.GetText();
        }

        return name is null ? GpplType.Unknown : lookupVariable(name, _currentProcedure);
    }

    private static GpplType PromoteNumeric(GpplType a, GpplType b) =>
        (a, b) switch
        {
            (GpplType.Integer, GpplType.Integer) => GpplType.Integer,
            _ => GpplType.Numeric,
        };
}
