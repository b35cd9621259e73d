/*
 * Defines the fixed identifiers the server shares: the language id, the file extension, the
 * display name, the log file name, one source string per diagnostic category, and diagnostic codes
 * grouped by category. The code numbers show their category: 1xxx for parser, 2xxx for semantic,
 * and 3xxx shared by encoding and limit checks.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace IxraRix.GPPL.Server;

static class GpplConstants
{
    public const string LanguageId = "gppl";
    public const string FileExtension = ".gpp";
    public const string AppName = "IxraRix GPPL IDE";
    public const string LogFileName = "gppl-server-.log";

    public const string ParserDiagnosticSource = "gppl-parser";
    public const string SemanticDiagnosticSource = "gppl-semantic";
    public const string EncodingDiagnosticSource = "gppl-encoding";
    public const string LimitDiagnosticSource = "gppl-limits";

    /// <summary>
    /// Built once when the type initializes; it matches documents by the gppl language id, not by
    /// the .gpp extension.
    /// </summary>
    public static TextDocumentSelector DocumentSelector { get; } =
        TextDocumentSelector.ForLanguage(LanguageId);

    /// <summary>
    /// Parser codes fall in bands: 1001–1002 for characters and strings, 1010–1011 for unclosed
    /// brackets, 1020–1022 for missing block ends, and 1099 for any other unexpected token.
    /// </summary>
    public static class ParserCodes
    {
        public const string UnterminatedString = "GPPL1001";
        public const string UnexpectedCharacter = "GPPL1002";
        public const string MissingClosingParenthesis = "GPPL1010";
        public const string MissingClosingBrace = "GPPL1011";
        public const string MissingEndp = "GPPL1020";
        public const string MissingEndif = "GPPL1021";
        public const string MissingEndw = "GPPL1022";
        public const string UnexpectedToken = "GPPL1099";
    }

    public static class SemanticCodes
    {
        public const string CannotRedeclareSystemVariable = "GPPL2001";
        public const string GlobalVariableAlreadyDeclared = "GPPL2002";
        public const string VariableAlreadyDeclaredInScope = "GPPL2003";
        public const string LocalShadowsGlobal = "GPPL2004";
        public const string MissingInitProcedure = "GPPL2005";
        public const string GlobalOutsideInit = "GPPL2006";
        public const string UndeclaredIdentifier = "GPPL2007";
        public const string TypeMismatch = "GPPL2008";
        public const string RegionCrossesProcedure = "GPPL2009";
    }

    public static class EncodingCodes
    {
        public const string NonRepresentableCharacters = "GPPL3001";
    }

    /// <summary>
    /// These share the 3xxx range with EncodingCodes, so a new code in either class must be checked
    /// against both to stay unique.
    /// </summary>
    public static class LimitCodes
    {
        public const string DocumentTooLarge = "GPPL3002";
        public const string NestingTooDeep = "GPPL3003";
    }
}
