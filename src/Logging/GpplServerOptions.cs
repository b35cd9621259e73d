namespace IxraRix.GPPL.Server.Logging;

/// <summary>
/// Server options. Development mode (<see cref="IsDevelopment"/> = true)
/// is intended for local debugging only.
/// </summary>
public sealed class GpplServerOptions
{
    /// <summary>
    /// True — local debugging mode.
    /// False — production mode.
    /// </summary>
    public bool IsDevelopment { get; init; }
}
