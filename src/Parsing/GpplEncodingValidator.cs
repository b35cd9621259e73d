namespace IxraRix.GPPL.Server.Parsing;

using System.Text;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;

/// <summary>
/// Validates an open document's text against the project's configured non-UTF-8 text encoding.
/// Posts are predominantly Windows-1252/1251, so characters that don't survive a
/// UTF-16→bytes(encoding)→string round-trip are replaced on save —
/// the validator marks them so the damage is discovered at edit time, not in the generated G-code.
/// </summary>
public static class GpplEncodingValidator
{
    /// <summary>
    /// Encodings registered on first need (Encoding.GetEncoding needs CodePagesEncodingProvider as .NET Core has no Windows-1252/1251).
    /// </summary>
    private static readonly Lazy<object?> _encodingProviderRegistration = new(() =>
    {
        // Returns null because the Lazy is only used for its one-time side effect of registering
        // the provider.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return null;
    }, LazyThreadSafetyMode.ExecutionAndPublication);


    /// <summary>
    /// Returns at most one diagnostic, which points at the first lossy character and carries the
    /// total lossy count; empty text or an unsupported encoding yields none.
    /// </summary>
    public static IReadOnlyList<Diagnostic> Validate(string text, string? encodingName, L10n? l10n = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            return Array.Empty<Diagnostic>();
        }

        var encoding = ResolveEncoding(encodingName);
        if (encoding is null)
        {
            return Array.Empty<Diagnostic>();
        }

        // Only characters that change through the encode/decode round-trip will be lost on save.
        var roundTrip = encoding.GetString(encoding.GetBytes(text));

        // Diff input and round-trip rune by rune, so a surrogate pair counts as one lost character;
        // the first differing rune is the one the diagnostic points at.
        var lossy = 0;
        var offset = -1;
        var replacementLength = 1;
        var runeOffset = 0;
        foreach (var rune in text.EnumerateRunes())
        {
            var length = rune.Utf16SequenceLength;
            // If the round-trip string is shorter, every remaining rune is treated as lost rather
            // than indexed out of range.
            var differs = runeOffset + length > roundTrip.Length;
            for (var i = 0; i < length && !differs; i++)
            {
                differs = roundTrip[runeOffset + i] != text[runeOffset + i];
            }

            if (differs)
            {
                lossy++;
                if (offset < 0)
                {
                    offset = runeOffset;
                    // For a surrogate pair the range covers both UTF-16 units, e.g. an emoji at
                    // column 4 gives the range 4–6.
                    replacementLength = length;
                }
            }

            runeOffset += length;
        }

        if (lossy == 0)
        {
            return Array.Empty<Diagnostic>();
        }

        var (line, col) = OffsetToLineCol(text, offset);
        // For a surrogate pair this is the high surrogate, which the label prints only as U+XXXX
        // because the half cannot be displayed alone.
        var character = text[offset];
        var encName = PrettyEncodingName(encodingName);
        var charLabel = char.IsControl(character) || char.IsHighSurrogate(character)
            ? $"U+{(int)character:X4}"
            : $"'{character}' (U+{(int)character:X4})";
        l10n ??= L10n.Load();
        var message = lossy == 1
            ? l10n.Get("diag.encoding_single", encName, charLabel)
            : l10n.Get("diag.encoding_multiple", lossy, encName, charLabel);

        return new[]
        {
            new Diagnostic
            {
                Range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(line, col, line, col + replacementLength),
                Severity = DiagnosticSeverity.Warning,
                Source = GpplConstants.EncodingDiagnosticSource,
                Code = GpplConstants.EncodingCodes.NonRepresentableCharacters,
                Message = message,
                Data = (int)character,
            },
        };
    }

    public static Encoding? ResolveEncoding(string? encodingName)
    {
        EnsureEncodingProviderRegistered();
        // Matching is case-insensitive; any name outside the six aliases, including null, disables
        // validation.
        return encodingName?.ToLowerInvariant() switch
        {
            "windows1252" or "windows-1252" or "cp1252" => Encoding.GetEncoding(1252),
            "windows1251" or "windows-1251" or "cp1251" => Encoding.GetEncoding(1251),
            _ => null,
        };
    }

    private static string PrettyEncodingName(string? encodingName)
    {
        var lower = encodingName?.ToLowerInvariant();
        // Any name that is not a 1251 alias is shown as Windows-1252, since Validate only reaches
        // this after ResolveEncoding succeeded.
        return lower is "windows1251" or "windows-1251" or "cp1251" ? "Windows-1251" : "Windows-1252";
    }

    /// <summary>
    /// Encoding.GetEncoding(1251/1252) throws on a bare .NET host — the shared Lazy funnel all
    /// Encoding.GetEncoding calls go through, so CodePages is registered exactly once, before any.
    /// </summary>
    private static void EnsureEncodingProviderRegistered() => _ = _encodingProviderRegistration.Value;

    /// <summary>
    /// Computes the zero-based line/column pair for a given position in <paramref name="text"/>.
    /// </summary>
    private static (int Line, int Col) OffsetToLineCol(string text, int offset)
    {
        var line = 0;
        var col = 0;
        // Only '\n' starts a new line, so a '\r' counts as a column; this matches Lines in
        // GpplDocumentSnapshot, which also splits on '\n' only.
        for (var i = 0; i < offset && i < text.Length; i++)
        {
            if (text[i] == '\n')
            {
                line++;
                col = 0;
            }
            else
            {
                col++;
            }
        }

        return (line, col);
    }
}
