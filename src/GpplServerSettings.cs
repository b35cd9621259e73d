/*
 * Holds server settings, each starting at its default; every field is volatile, so a value written
 * on one thread is seen by later reads on other threads without locks.
 */
namespace IxraRix.GPPL.Server;

public sealed class GpplServerSettings
{
    public const string DefaultEncoding = "windows1252";
    public const int DefaultWorkspaceMaxFiles = 5000;

    public static readonly string[] DefaultWorkspaceExcludeGlobs =
    [
        "**/node_modules/**",
        "**/.git/**",
        "**/bin/**",
        "**/obj/**",
        "**/dist/**",
        "**/out/**",
    ];

    public volatile string EncodingName = DefaultEncoding;
    public volatile int WorkspaceMaxFiles = DefaultWorkspaceMaxFiles;
    /// <summary>
    /// Volatile applies only to the array reference, which starts as the same array instance as
    /// DefaultWorkspaceExcludeGlobs.
    /// </summary>
    public volatile string[] WorkspaceExcludeGlobs = DefaultWorkspaceExcludeGlobs;
}
