using IxraRix.GPPL.Server.Parsing;

namespace IxraRix.GPPL.Server.Localization;

/// <summary>
/// Mutable, DI-managed container for current-session localized resources.
/// Initialized once at startup (initialize / locale) and shared across the entire session.
/// </summary>
public sealed class GpplLocaleHolder
{
    /// <summary>
    /// Defaults are usable before Initialize runs, so early requests still get English texts and
    /// the default catalogue.
    /// </summary>
    public L10n L10n { get; private set; } = L10n.Load(null);
    public GpplSystemCatalog Catalog { get; private set; } = GpplSystemCatalog.Load();
    public GpplBuiltinFunctionCatalog Builtins { get; private set; } = GpplBuiltinFunctionCatalog.Load(null);

    /// <summary>
    /// Initializes all localized resource containers. Subsequent calls to
    /// <see cref="L10n.Get(string)"/> and <c>Catalog</c> / <c>Builtins</c> properties
    /// return strings in this locale.
    /// </summary>
    public void Initialize(string? locale)
    {
        // The three properties are replaced one at a time, so a reader running concurrently may
        // briefly see a mix of old and new locales.
        L10n = L10n.Load(locale);
        Catalog = GpplSystemCatalog.Load(locale);
        Builtins = GpplBuiltinFunctionCatalog.Load(locale);
    }
}
