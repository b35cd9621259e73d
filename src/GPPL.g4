// GPPL: the post-processor language. The token order matters: the formatter and the semantic
// tokens handler test ranges of token types; keywords stand before Id so they win.
grammar GPPL;

options { caseInsensitive = true; }

// ---- parser ----

post
    : (endOfLine | including | procedureDefinition (endOfLine | EOF))* EOF
    ;

// The last line of a post may be a comment with no line break after it.
endOfLine
    : Comment? NewLine+
    | Comment EOF
    ;

including
    : Inc stringConstant endOfLine
    ;

procedureDefinition
    : procedureDeclaration expression* endProcedureDeclaration
    ;

procedureDeclaration
    : procedureNameDeclaration procedureArgumentsDeclaration? endOfLine
    ;

// The line break after endp belongs to post, so a procedure's range ends at its endp.
endProcedureDeclaration
    : Endp
    ;

procedureNameDeclaration
    : ProcedureName
    | id
    ;

leftParenthesis
    : LeftParenthesis
    ;

rightParenthesis
    : RightParenthesis
    ;

procedureArgumentsDeclaration
    : leftParenthesis (argumentDeclaration (Comma argumentDeclaration)*)? rightParenthesis
    ;

argumentDeclaration
    : variableType identifier
    ;

variableType
    : NumericType
    | IntegerType
    | StringType
    | LogicalType
    ;

id
    : Id
    ;

identifier
    : array
    | id
    ;

array
    : id LeftBracket mathExpression (Comma mathExpression)* RightBracket
    ;

numbers
    : Integer
    | Numeric
    | Pi
    ;

runtimeInterruption
    : (Return | Abort | Exit | Break) endOfLine
    ;

variableDeclaration
    : scope? variableType identifier (Comma identifier)* endOfLine
    ;

scope
    : GlobalScope
    | LocalScope
    ;

procedureCall
    : Call procedureNameDeclaration procedureArguments? endOfLine
    ;

procedureArguments
    : leftParenthesis (procedureArgument (Comma procedureArgument)*)? rightParenthesis
    ;

procedureArgument
    : rightPartOfAssignment
    ;

traceStatement
    : Trace stringExpression endOfLine
    ;

printStatement
    : Print (stringExpression | nonStringExpression) (Comma (stringExpression | nonStringExpression))* endOfLine
    ;

inputStatement
    : Input stringConstant Comma identifier endOfLine
    ;

expression
    : variableDeclaration
    | assignment
    | procedureCall
    | codeGeneration
    | traceStatement
    | printStatement
    | inputStatement
    | runtimeInterruption
    | conditionalStatement
    | whileStatement
    | endOfLine
    ;

assignment
    : leftPartOfAssignment AssignmentOperator rightPartOfAssignment endOfLine
    ;

leftPartOfAssignment
    : identifier
    ;

rightPartOfAssignment
    : mathExpression
    | stringExpression
    | logicalExpression
    | specialFunctionCall
    ;

specialFunctionCall
    : id leftParenthesis (specialFunctionCallArgument (Comma specialFunctionCallArgument)*)? rightParenthesis
    ;

specialFunctionCallArgument
    : rightPartOfAssignment
    ;

whileStatement
    : whileStmt expression* endWile
    ;

whileStmt
    : While condition endOfLine
    ;

endWile
    : Endw endOfLine
    ;

codeGeneration
    : LeftCurlyBracket codeGenerationMember (Comma? codeGenerationMember)* RightCurlyBracket endOfLine
    ;

codeGenerationMember
    : conditionalCodeGenerationMember
    | unconditionalCodeGenerationMember
    ;

unconditionalCodeGenerationMember
    : Nb
    | Nl
    | colrel
    | col
    | formattedOutput
    | unformattedOutput
    ;

conditionalCodeGenerationMember
    : Question (formattedOutput | unformattedOutput)
    ;

unformattedOutput
    : codeGenerationStringExpression
    ;

col
    : Col leftParenthesis mathExpression rightParenthesis
    ;

colrel
    : Col leftParenthesis (Plus | Minus) mathExpression rightParenthesis
    ;

formattedOutput
    : identifier Colon formatOfOutput
    ;

formatOfOutput
    : stringConstant
    | numbers
    ;

stringConstant
    : String
    | Char
    ;

stringExpressionMember
    : stringConstant
    | stringFunction
    | identifier
    ;

stringExpression
    : stringExpressionMember (Ampersand stringExpressionMember)*
    ;

codeGenerationStringExpression
    : codeGenerationStringMember+
    ;

codeGenerationStringMember
    : stringConstant
    | stringFunction
    | numericFunction
    | identifier
    ;

nonStringExpression
    : mathExpression
    | logicalExpression
    ;

conditionalStatement
    : ifStatement expression* (elseIfStatement expression*)* (elseStatement expression*)? endifStatement
    ;

ifStatement
    : If condition Then? endOfLine
    ;

elseIfStatement
    : Elseif condition Then? endOfLine
    ;

elseStatement
    : Else endOfLine
    ;

endifStatement
    : Endif endOfLine
    ;

condition
    : logicalExpression
    ;

booleanConstant
    : BooleanConstant
    ;

logicalExpressionMember
    : booleanConstant
    | logicalFunction
    | comparisonExpr
    | negation
    | leftParenthesis logicalExpression rightParenthesis
    | identifier
    ;

logicalExpression
    : logicalExpressionMember ((And | Or) logicalExpressionMember)*
    ;

logicalFunction
    : active
    | change
    | even
    | odd
    ;

active
    : Active leftParenthesis identifier rightParenthesis
    ;

change
    : Change leftParenthesis identifier rightParenthesis
    ;

even
    : Even leftParenthesis mathExpression rightParenthesis
    ;

odd
    : Odd leftParenthesis mathExpression rightParenthesis
    ;

comparisonExpr
    : comparisonOperand comparison comparisonOperand
    ;

comparisonOperand
    : identifier leftParenthesis (specialFunctionCallArgument (Comma specialFunctionCallArgument)*)? rightParenthesis
    | mathExpression
    | stringExpression
    ;

comparison
    : comparisonSign
    | comparisonWord
    ;

comparisonSign
    : Equal
    | NotEqual
    | Less
    | LessOrEqual
    | Greater
    | GreaterOrEqual
    ;

comparisonWord
    : Eq
    | Ne
    | Lt
    | Le
    | Gt
    | Ge
    ;

negation
    : (notWord | not) logicalExpressionMember
    ;

notWord
    : NotWord
    ;

not
    : Not
    ;

mathExpression
    : leftParenthesis mathExpression rightParenthesis
    | Minus mathExpression
    | mathExpression Percent
    | mathExpression (Multiply | Divide) mathExpression
    | mathExpression (Plus | Minus) mathExpression
    | numbers
    | numericFunction
    | stringFunction
    | identifier
    ;

numericFunction
    : digitsNumericFunction
    | positiveIntNumericFunction
    ;

stringFunction
    : digitsStringFunction
    ;

// The "digits" functions take an optional ": digits" after their numeric argument.
digitsNumericFunction
    : Abs leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # abs
    | Acos leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # acos
    | Ang leftParenthesis mathExpression Comma mathExpression (Colon mathExpression)? rightParenthesis # ang
    | Asin leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # asin
    | Atan leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # atan
    | Atan2 leftParenthesis mathExpression Comma mathExpression (Colon mathExpression)? rightParenthesis # atan2
    | Cos leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # cos
    | Dist leftParenthesis mathExpression Comma mathExpression Comma mathExpression Comma mathExpression (Colon mathExpression)? rightParenthesis # dist
    | Exp leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # exp
    | Frac leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # frac
    | Int leftParenthesis mathExpression rightParenthesis # intFunc
    | Log leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # log
    | Log10 leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # log10
    | Mod leftParenthesis mathExpression Comma mathExpression rightParenthesis # mod
    | Norm360 leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # norm360
    | Pow leftParenthesis mathExpression Comma mathExpression (Colon mathExpression)? rightParenthesis # pow
    | Round leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # round
    | Round2val leftParenthesis mathExpression Comma mathExpression rightParenthesis # round2val
    | Sign leftParenthesis mathExpression rightParenthesis # sign
    | Sin leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # sin
    | Sqrt leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # sqrt
    | Square leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # square
    | Tan leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # tan
    | Todeg leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # todeg
    | Torad leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # torad
    ;

// The array functions take an array name and answer a positive integer.
positiveIntNumericFunction
    : Adims leftParenthesis id rightParenthesis # adims
    | Alen leftParenthesis id (Comma mathExpression)? rightParenthesis # alen
    | Asize leftParenthesis id rightParenthesis # asize
    ;

digitsStringFunction
    : Date leftParenthesis rightParenthesis # date
    | Dup leftParenthesis stringExpression Comma mathExpression rightParenthesis # dup
    | Instr leftParenthesis stringExpression Comma stringExpression rightParenthesis # instr
    | Left leftParenthesis stringExpression Comma mathExpression rightParenthesis # left
    | Lower leftParenthesis stringExpression rightParenthesis # lower
    | Replace leftParenthesis stringExpression Comma stringExpression Comma stringExpression rightParenthesis # replace
    | Rev leftParenthesis stringExpression rightParenthesis # rev
    | Right leftParenthesis stringExpression Comma mathExpression rightParenthesis # right
    | Space leftParenthesis mathExpression rightParenthesis # space
    | Strlen leftParenthesis stringExpression rightParenthesis # strlen
    | Substr leftParenthesis stringExpression Comma mathExpression Comma mathExpression rightParenthesis # substr
    | Time leftParenthesis rightParenthesis # time
    | Tonum leftParenthesis stringExpression rightParenthesis # tonum
    | Tostr leftParenthesis mathExpression (Colon mathExpression)? rightParenthesis # tostr
    | Trim leftParenthesis stringExpression rightParenthesis # trim
    | Upper leftParenthesis stringExpression rightParenthesis # upper
    ;

// ---- lexer ----

WS: [ \t]+ -> skip;
Comment: ';' ~[\r\n]*;

Abs: 'abs';
Acos: 'acos';
Adims: 'adims';
Alen: 'alen';
Ang: 'ang';
Asin: 'asin';
Asize: 'asize';
Atan: 'atan';
Atan2: 'atan2';
Cos: 'cos';
Dist: 'dist';
Exp: 'exp';
Frac: 'frac';
Int: 'int';
Log: 'log';
Log10: 'log10';
Mod: 'mod';
Norm360: 'norm360';
Pow: 'pow';
Round: 'round';
Round2val: 'round2val';
Sign: 'sign';
Sin: 'sin';
Sqrt: 'sqrt';
Square: 'square';
Tan: 'tan';
Todeg: 'todeg';
Torad: 'torad';

Date: 'date';
Dup: 'dup';
Instr: 'instr';
Left: 'left';
Lower: 'lower';
Replace: 'replace';
Rev: 'rev';
Right: 'right';
Space: 'space';
Strlen: 'strlen';
Substr: 'substr';
Time: 'time';
Tonum: 'tonum';
Tostr: 'tostr';
Trim: 'trim';
Upper: 'upper';

Eq: 'eq';
Ne: 'ne';
Lt: 'lt';
Le: 'le';
Gt: 'gt';
Ge: 'ge';

Equal: '==';
NotEqual: '<>';
Less: '<';
LessOrEqual: '<=';
Greater: '>';
GreaterOrEqual: '>=';

GlobalScope: 'global';
LocalScope: 'local';

NumericType: 'numeric';
IntegerType: 'integer';
StringType: 'string';
LogicalType: 'logical';

Call: 'call';
Inc: 'inc';

Active: 'active';
Change: 'change';
Even: 'even';
Odd: 'odd';

If: 'if';
Then: 'then';
Elseif: 'elseif';
Else: 'else';
Endif: 'endif';
While: 'while';
Endw: 'endw';

BooleanConstant: 'true' | 'false';
NotWord: 'not';
Not: '!';
And: 'and';
Or: 'or';
Endp: 'endp';
Trace: 'trace';

Return: 'return';
Abort: 'abort';
Exit: 'exit';
Break: 'break';

Print: 'print';
Input: 'input';
Nb: 'nb';
Nl: 'nl';
Col: 'col';

Plus: '+';
Minus: '-';
Multiply: '*';
Divide: '/';
Ampersand: '&';
AssignmentOperator: '=';

Pi: 'pi';

Comma: ',';
Colon: ':';

LeftParenthesis: '(';
RightParenthesis: ')';
LeftCurlyBracket: '{';
RightCurlyBracket: '}';
LeftBracket: '[';
RightBracket: ']';

Id: [a-z_] [a-z0-9_]*;

String: '"' (~["\\\r\n] | '\\' ~[\r\n])* '"';
Char: '\'' (~['\\\r\n] | '\\' ~[\r\n])* '\'';

NewLine: '\r\n' | '\n' | '\r';

Question: '?';
Percent: '%';

ProcedureName: '@' [a-z_] [a-z0-9_]*;

Integer: [0-9]+;
Numeric: [0-9]+ '.' [0-9]* | '.' [0-9]+;
