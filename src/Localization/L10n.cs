using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace IxraRix.GPPL.Server.Localization;

/// <summary>
/// Localized diagnostic message strings.
/// Locale is determined by the client (LSP initialize.locale parameter) and loaded from
/// embedded JSON resources whose names end with .Localization.{locale}.json (e.g. .Localization.en.json).
/// Fallback: the default locale is English (en).
/// </summary>
public sealed class L10n
{
    /// <summary>
    /// Default locale and fallback language. Diagnostic message texts are in this language
    /// when the client does not supply a valid <c>initialize.locale</c>.
    /// </summary>
    private const string DefaultLocale = "en";

    /// <summary>Supported locales — values of the <c>initialize.locale</c> parameter that have a corresponding embedded resource.</summary>
    private static readonly string[] SupportedLocales = ["en", "ru", "de"];

    public string Locale { get; }
    private readonly Dictionary<string, string> _strings;
    private readonly Dictionary<string, string> _fallback;
    private readonly CultureInfo _culture;

    private L10n(string locale, Dictionary<string, string> strings, Dictionary<string, string> fallback)
    {
        Locale = locale;
        // Culture of the locale is used when formatting placeholders ({0}).
        _culture = CultureInfo.GetCultureInfo(locale);
        _strings = strings;
        _fallback = fallback;
    }

    /// <summary>
    /// Returns the localized string for a key, or the default (English) string, or the key itself.
    /// </summary>
    public string Get(string key) =>
        _strings.TryGetValue(key, out var val) ? val :
        _fallback.TryGetValue(key, out var fb) ? fb : key;

    /// <summary>
    /// Formats a string with arguments (like string.Format).
    /// </summary>
    public string Get(string key, params object[] args)
    {
        var template = Get(key);
        // A template whose placeholders do not match the arguments is returned unformatted instead
        // of throwing.
        try { return string.Format(_culture, template, args); }
        catch (FormatException) { return template; }
    }

    /// <summary>
    /// Loads resources for the given locale. Default is English if the file is missing or locale is unknown.
    /// </summary>
    public static L10n Load(string? locale = null)
    {
        var normalized = NormalizeLocale(locale);
        var asm = Assembly.GetExecutingAssembly();

        // Always load English as a fallback source (even if the requested locale is English).
        Dictionary<string, string> defaults = LoadResource(asm, DefaultLocale);

        // For English both dictionaries are the same instance, so the fallback lookup repeats the
        // first one.
        Dictionary<string, string> strings = normalized == DefaultLocale
            ? defaults
            : LoadResource(asm, normalized);

        return new L10n(normalized, strings, defaults);
    }

    /// <summary>
    /// Normalizes the locale from the LSP initialize.locale parameter (e.g. "ru-RU" → "ru").
    /// Unknown locales fall back to the default English locale (<see cref="DefaultLocale"/>).
    /// </summary>
    private static string NormalizeLocale(string? locale)
    {
        if (string.IsNullOrWhiteSpace(locale)) return DefaultLocale;
        var lang = locale.Length >= 2 ? locale[..2].ToLowerInvariant() : locale.ToLowerInvariant();
        // Only the first two letters are compared, so "de-AT" becomes "de" and "fr-FR" becomes
        // "en".
        return SupportedLocales.Contains(lang) ? lang : DefaultLocale;
    }

    /// <summary>
    /// Loads a JSON resource by locale; empty dictionary if not found.
    /// </summary>
    private static Dictionary<string, string> LoadResource(Assembly asm, string locale)
    {
        // Resource name: <prefix>.Localization.<locale>.json; the prefix depends on the root namespace.
        var suffix = $".Localization.{locale}.json";
        var resource = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));

        // A missing resource gives an empty table; Get then falls back to English or returns the
        // key.
        if (resource is null) return new();

        using var stream = asm.GetManifestResourceStream(resource)!;
        // A null result from JSON "null" becomes an empty table rather than failing.
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            ?? new();
    }
}
