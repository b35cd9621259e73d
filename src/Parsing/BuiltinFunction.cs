/*
 * Immutable record holding one built-in function's signature, category, Parenless flag and
 * documentation text with examples.
 */
namespace IxraRix.GPPL.Server.Parsing;

public sealed record BuiltinFunction(
    string Name, BuiltinCategory Category, GpplType Returns,
    IReadOnlyList<BuiltinParameter> Parameters, bool Parenless,
    string Summary, string Remarks, IReadOnlyList<string> Examples);
