using System;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Semantic category of a built-in function.
/// </summary>
public enum BuiltinCategory
{
    /// <summary>
    /// Get is a category of its own, separate from the three value types.
    /// </summary>
    Numeric,
    String,
    Logical,
    Get,
}
