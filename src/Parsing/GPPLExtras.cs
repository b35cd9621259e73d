namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Extra semantic token kinds beyond the standard LSP set.
/// </summary>
public enum GpplExtraTokenKind
{
    /// <summary>
    /// Values count on from the end of the standard LSP token kinds, so their numbers are offsets,
    /// not indices into the standard set.
    /// </summary>
    Namespace = 0,
    Type      = 1,
}

/// <summary>
/// Symbol-modifiers bitfield.
/// </summary>
[System.Flags]
public enum GpplSymbolModifiers : int
{
    /// <summary>
    /// Flags combine with bitwise OR; None must stay zero so an empty set tests false.
    /// </summary>
    None     = 0,
    System   = 1 << 0,  // Built-in / reserved identifier
    ReadOnly = 1 << 1,
    Vmid     = 1 << 2,
}

/// <summary>
/// None means the line holds no region marker.
/// </summary>
internal enum GpplRegionMarkerKind
{
    /// <summary>Not a region marker.</summary>
    None  = 0,
    /// <summary><c>;#region Name</c>.</summary>
    Start = 1,
    /// <summary><c>;#endregion</c>.</summary>
    End   = 2,
}

public enum GpplScopeKind
{
    Global = 0,
    Local  = 1,
}

public enum GpplSymbolKind
{
    Variable  = 0,
    Procedure = 1,
    Parameter = 2,
}

public enum GpplType
{
    Numeric = 0,
    Integer = 1,
    String  = 2,
    Logical = 3,
    Unknown = 4,
}
