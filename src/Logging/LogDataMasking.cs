namespace IxraRix.GPPL.Server.Logging;

/// <summary>
/// Centralized masking of sensitive data in logs.
///
/// WHAT IS SENSITIVE:
/// - License serials.
/// - Client file paths and URIs (.gpp, .vmid) — reveal the workspace layout.
/// </summary>
public static class LogDataMasking
{
    /// <summary>Number of the serial's last characters that are safe to log.</summary>
    private const int SerialSuffixLength = 4;

    /// <summary>
    /// Masks the serial: shows only the last 4 characters, e.g. <c>***-1234</c>.
    /// Example: "TST-SN-2026-XYZZ-001" → "***--001"
    /// </summary>
    public static string MaskSerial(string? serial)
    {
        if (string.IsNullOrWhiteSpace(serial)) return "***";
        var trimmed = serial.Trim();
        // Serials of 4 characters or fewer are fully hidden, so the suffix never exposes the whole
        // value. Example: "AB-12345" gives "***-2345".
        return trimmed.Length > SerialSuffixLength
            ? $"***-{trimmed[^SerialSuffixLength..]}"
            : "***";
    }

    /// <summary>
    /// Masks a file path/URI: returns only the file name (basename).
    /// Example: "file:///C:/Users/CAM/workspace/Macro.gpp" → "Macro.gpp"
    /// Supports both "file://" URIs and OS paths with "\" or "/".
    /// </summary>
    public static string MaskPath(string? pathOrUri)
    {
        if (string.IsNullOrWhiteSpace(pathOrUri)) return "<unknown>";

        var s = pathOrUri;

        // Drop query and fragment before extracting the basename.
        var queryIdx = s.IndexOfAny(new[] { '?', '#' });
        // Cut at the first '?' or '#' so query text never reaches the log, even when the character
        // is part of a plain path.
        if (queryIdx >= 0) s = s[..queryIdx];

        // Trailing separators are removed so "dir/sub/" yields "sub" instead of an empty name.
        s = s.TrimEnd('/', '\\');
        if (s.Length == 0) return "<unknown>";

        var lastSep = s.LastIndexOfAny(new[] { '/', '\\' });
        var name = lastSep >= 0 ? s[(lastSep + 1)..] : s;

        // Unescape %XX escapes (a space from DocumentUri.Path arrives as '%20'); only
        // the extracted basename is unescaped.
        try { return Uri.UnescapeDataString(name); }
        catch (UriFormatException) { return name; }
    }
}
