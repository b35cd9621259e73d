using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using System;

namespace IxraRix.GPPL.Server {
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.13.1")]
[System.CLSCompliant(false)]
public interface IGPPLVisitor<Result> : IParseTreeVisitor<Result> {
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.post"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitPost([NotNull] GPPLParser.PostContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.endOfLine"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitEndOfLine([NotNull] GPPLParser.EndOfLineContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.including"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitIncluding([NotNull] GPPLParser.IncludingContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureDefinition"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureDefinition([NotNull] GPPLParser.ProcedureDefinitionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureDeclaration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureDeclaration([NotNull] GPPLParser.ProcedureDeclarationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.endProcedureDeclaration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitEndProcedureDeclaration([NotNull] GPPLParser.EndProcedureDeclarationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureNameDeclaration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureNameDeclaration([NotNull] GPPLParser.ProcedureNameDeclarationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.leftParenthesis"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLeftParenthesis([NotNull] GPPLParser.LeftParenthesisContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.rightParenthesis"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRightParenthesis([NotNull] GPPLParser.RightParenthesisContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureArgumentsDeclaration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureArgumentsDeclaration([NotNull] GPPLParser.ProcedureArgumentsDeclarationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.argumentDeclaration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitArgumentDeclaration([NotNull] GPPLParser.ArgumentDeclarationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.variableType"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitVariableType([NotNull] GPPLParser.VariableTypeContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.id"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitId([NotNull] GPPLParser.IdContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.identifier"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitIdentifier([NotNull] GPPLParser.IdentifierContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.array"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitArray([NotNull] GPPLParser.ArrayContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.numbers"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNumbers([NotNull] GPPLParser.NumbersContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.runtimeInterruption"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRuntimeInterruption([NotNull] GPPLParser.RuntimeInterruptionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.variableDeclaration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitVariableDeclaration([NotNull] GPPLParser.VariableDeclarationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.scope"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitScope([NotNull] GPPLParser.ScopeContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureCall"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureCall([NotNull] GPPLParser.ProcedureCallContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureArguments"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureArguments([NotNull] GPPLParser.ProcedureArgumentsContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.procedureArgument"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitProcedureArgument([NotNull] GPPLParser.ProcedureArgumentContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.traceStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTraceStatement([NotNull] GPPLParser.TraceStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.printStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitPrintStatement([NotNull] GPPLParser.PrintStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.inputStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitInputStatement([NotNull] GPPLParser.InputStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.expression"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitExpression([NotNull] GPPLParser.ExpressionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.assignment"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAssignment([NotNull] GPPLParser.AssignmentContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.leftPartOfAssignment"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLeftPartOfAssignment([NotNull] GPPLParser.LeftPartOfAssignmentContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.rightPartOfAssignment"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRightPartOfAssignment([NotNull] GPPLParser.RightPartOfAssignmentContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.specialFunctionCall"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSpecialFunctionCall([NotNull] GPPLParser.SpecialFunctionCallContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.specialFunctionCallArgument"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSpecialFunctionCallArgument([NotNull] GPPLParser.SpecialFunctionCallArgumentContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.whileStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitWhileStatement([NotNull] GPPLParser.WhileStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.whileStmt"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitWhileStmt([NotNull] GPPLParser.WhileStmtContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.endWile"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitEndWile([NotNull] GPPLParser.EndWileContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.codeGeneration"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCodeGeneration([NotNull] GPPLParser.CodeGenerationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.codeGenerationMember"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCodeGenerationMember([NotNull] GPPLParser.CodeGenerationMemberContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.unconditionalCodeGenerationMember"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitUnconditionalCodeGenerationMember([NotNull] GPPLParser.UnconditionalCodeGenerationMemberContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.conditionalCodeGenerationMember"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitConditionalCodeGenerationMember([NotNull] GPPLParser.ConditionalCodeGenerationMemberContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.unformattedOutput"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitUnformattedOutput([NotNull] GPPLParser.UnformattedOutputContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.col"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCol([NotNull] GPPLParser.ColContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.colrel"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitColrel([NotNull] GPPLParser.ColrelContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.formattedOutput"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitFormattedOutput([NotNull] GPPLParser.FormattedOutputContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.formatOfOutput"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitFormatOfOutput([NotNull] GPPLParser.FormatOfOutputContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.stringConstant"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitStringConstant([NotNull] GPPLParser.StringConstantContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.stringExpressionMember"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitStringExpressionMember([NotNull] GPPLParser.StringExpressionMemberContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.stringExpression"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitStringExpression([NotNull] GPPLParser.StringExpressionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.codeGenerationStringExpression"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCodeGenerationStringExpression([NotNull] GPPLParser.CodeGenerationStringExpressionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.codeGenerationStringMember"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCodeGenerationStringMember([NotNull] GPPLParser.CodeGenerationStringMemberContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.nonStringExpression"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNonStringExpression([NotNull] GPPLParser.NonStringExpressionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.conditionalStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitConditionalStatement([NotNull] GPPLParser.ConditionalStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.ifStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitIfStatement([NotNull] GPPLParser.IfStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.elseIfStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitElseIfStatement([NotNull] GPPLParser.ElseIfStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.elseStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitElseStatement([NotNull] GPPLParser.ElseStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.endifStatement"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitEndifStatement([NotNull] GPPLParser.EndifStatementContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.condition"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCondition([NotNull] GPPLParser.ConditionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.booleanConstant"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitBooleanConstant([NotNull] GPPLParser.BooleanConstantContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.logicalExpressionMember"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLogicalExpressionMember([NotNull] GPPLParser.LogicalExpressionMemberContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.logicalExpression"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLogicalExpression([NotNull] GPPLParser.LogicalExpressionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.logicalFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLogicalFunction([NotNull] GPPLParser.LogicalFunctionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.active"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitActive([NotNull] GPPLParser.ActiveContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.change"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitChange([NotNull] GPPLParser.ChangeContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.even"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitEven([NotNull] GPPLParser.EvenContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.odd"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitOdd([NotNull] GPPLParser.OddContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.comparisonExpr"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitComparisonExpr([NotNull] GPPLParser.ComparisonExprContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.comparisonOperand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitComparisonOperand([NotNull] GPPLParser.ComparisonOperandContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.comparison"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitComparison([NotNull] GPPLParser.ComparisonContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.comparisonSign"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitComparisonSign([NotNull] GPPLParser.ComparisonSignContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.comparisonWord"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitComparisonWord([NotNull] GPPLParser.ComparisonWordContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.negation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNegation([NotNull] GPPLParser.NegationContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.notWord"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNotWord([NotNull] GPPLParser.NotWordContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.not"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNot([NotNull] GPPLParser.NotContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.mathExpression"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitMathExpression([NotNull] GPPLParser.MathExpressionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.numericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNumericFunction([NotNull] GPPLParser.NumericFunctionContext context);
	/// <summary>
	/// Visit a parse tree produced by <see cref="GPPLParser.stringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitStringFunction([NotNull] GPPLParser.StringFunctionContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>abs</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAbs([NotNull] GPPLParser.AbsContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>acos</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAcos([NotNull] GPPLParser.AcosContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>adims</c>
	/// labeled alternative in <see cref="GPPLParser.positiveIntNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAdims([NotNull] GPPLParser.AdimsContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>alen</c>
	/// labeled alternative in <see cref="GPPLParser.positiveIntNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAlen([NotNull] GPPLParser.AlenContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>ang</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAng([NotNull] GPPLParser.AngContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>asin</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAsin([NotNull] GPPLParser.AsinContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>asize</c>
	/// labeled alternative in <see cref="GPPLParser.positiveIntNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAsize([NotNull] GPPLParser.AsizeContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>atan</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAtan([NotNull] GPPLParser.AtanContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>atan2</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitAtan2([NotNull] GPPLParser.Atan2Context context);
	/// <summary>
	/// Visit a parse tree produced by the <c>cos</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitCos([NotNull] GPPLParser.CosContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>dist</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitDist([NotNull] GPPLParser.DistContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>exp</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitExp([NotNull] GPPLParser.ExpContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>frac</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitFrac([NotNull] GPPLParser.FracContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>intFunc</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitIntFunc([NotNull] GPPLParser.IntFuncContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>log</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLog([NotNull] GPPLParser.LogContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>log10</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLog10([NotNull] GPPLParser.Log10Context context);
	/// <summary>
	/// Visit a parse tree produced by the <c>mod</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitMod([NotNull] GPPLParser.ModContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>norm360</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitNorm360([NotNull] GPPLParser.Norm360Context context);
	/// <summary>
	/// Visit a parse tree produced by the <c>pow</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitPow([NotNull] GPPLParser.PowContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>round</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRound([NotNull] GPPLParser.RoundContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>round2val</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRound2val([NotNull] GPPLParser.Round2valContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>sign</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSign([NotNull] GPPLParser.SignContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>sin</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSin([NotNull] GPPLParser.SinContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>sqrt</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSqrt([NotNull] GPPLParser.SqrtContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>square</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSquare([NotNull] GPPLParser.SquareContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>tan</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTan([NotNull] GPPLParser.TanContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>todeg</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTodeg([NotNull] GPPLParser.TodegContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>torad</c>
	/// labeled alternative in <see cref="GPPLParser.digitsNumericFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTorad([NotNull] GPPLParser.ToradContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>date</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitDate([NotNull] GPPLParser.DateContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>dup</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitDup([NotNull] GPPLParser.DupContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>instr</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitInstr([NotNull] GPPLParser.InstrContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>left</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLeft([NotNull] GPPLParser.LeftContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>lower</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitLower([NotNull] GPPLParser.LowerContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>replace</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitReplace([NotNull] GPPLParser.ReplaceContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>rev</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRev([NotNull] GPPLParser.RevContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>right</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitRight([NotNull] GPPLParser.RightContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>space</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSpace([NotNull] GPPLParser.SpaceContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>strlen</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitStrlen([NotNull] GPPLParser.StrlenContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>substr</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitSubstr([NotNull] GPPLParser.SubstrContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>time</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTime([NotNull] GPPLParser.TimeContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>tonum</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTonum([NotNull] GPPLParser.TonumContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>tostr</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTostr([NotNull] GPPLParser.TostrContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>trim</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitTrim([NotNull] GPPLParser.TrimContext context);
	/// <summary>
	/// Visit a parse tree produced by the <c>upper</c>
	/// labeled alternative in <see cref="GPPLParser.digitsStringFunction"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	Result VisitUpper([NotNull] GPPLParser.UpperContext context);
}
} // namespace IxraRix.GPPL.Server
