using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Information about a GPPL system variable (without the leading <c>_</c>).
/// </summary>
/// <param name="Name">Name without <c>_</c>, e.g. <c>TABLE_X</c>.</param>
/// <param name="Type">Type determined by prefix (numeric / integer / string).</param>
/// <param name="Summary">Brief description (may be empty).</param>
public sealed record SystemVariable(string Name, GpplType Type, string Summary);

/// <summary>
/// Information about a GPPL system procedure (underscored method without the leading <c>_</c>).
/// </summary>
/// <param name="Name">Name without <c>_</c>, e.g. <c>DrawCircle</c>.</param>
/// <param name="Description">Brief description (may be empty).</param>
public sealed record SystemProcedure(string Name, string Description);

/// <summary>
/// Read-only catalogue of built-in GPPL variables (<c>_X</c>, <c>_TABLE_X</c>, <c>_FEED</c>, …)
/// and procedures (<c>_DrawCircle</c>, <c>_Msg</c>, …).
///
/// System names in GPPL are NOT declared in the script — they are pre-registered
/// in the IxraRix kernel. Semantic validators must use this catalogue to avoid
/// false-positive "unknown variable/procedure" diagnostics.
///
/// Data is loaded from embedded JSON resources; localized summaries and procedure
/// descriptions are taken from locale-specific resources when available.
/// </summary>
public sealed class GpplSystemCatalog
{
    private readonly Dictionary<string, SystemVariable> _variables;
    private readonly Dictionary<string, SystemProcedure> _procedures;

    /// <summary>All known system variables, keyed by name (case-insensitive).</summary>
    public IReadOnlyDictionary<string, SystemVariable> Variables => _variables;

    /// <summary>All known system procedures, keyed by name (case-insensitive).</summary>
    public IReadOnlyDictionary<string, SystemProcedure> Procedures => _procedures;

    private GpplSystemCatalog(Dictionary<string, SystemVariable> variables, Dictionary<string, SystemProcedure> procedures)
    {
        _variables = variables;
        _procedures = procedures;
    }

    public SystemVariable? FindVariable(string name)
        => _variables.TryGetValue(name, out var v) ? v : null;

    public SystemProcedure? FindProcedure(string name)
        => _procedures.TryGetValue(name, out var p) ? p : null;

    /// <summary>True if the variable/procedure name matches the system catalogue.</summary>
    public bool IsSystemName(string name)
        => _variables.ContainsKey(name) || _procedures.ContainsKey(name);

    // ---- loading ----

    /// <summary>Loads the catalogue with default (non-localized) texts.</summary>
    public static GpplSystemCatalog Load() => Load(null);

    /// <summary>Loads the catalogue, applying localized texts for the given locale if available.</summary>
    public static GpplSystemCatalog Load(string? locale)
    {
        var asm = Assembly.GetExecutingAssembly();
        var suffix = NormalizeLocaleSuffix(locale);
        var variables = LoadVariables(asm, suffix);
        var procedures = LoadProcedures(asm, suffix);
        return new GpplSystemCatalog(variables, procedures);
    }

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private static Dictionary<string, SystemVariable> LoadVariables(Assembly asm, string suffix)
    {
        // Case-insensitive keys, so lookups by FindVariable, FindProcedure and IsSystemName match
        // regardless of the casing used in the script.
        var variables = new Dictionary<string, SystemVariable>(StringComparer.OrdinalIgnoreCase);
        var resourceName = FindResource(asm, "system-variables.json");
        // A missing resource yields an empty catalogue, so every underscored name then counts as
        // unknown.
        if (resourceName is null) return variables;

        using (var stream = asm.GetManifestResourceStream(resourceName)!)
        {
            var document = JsonSerializer.Deserialize<VariablesDocument>(stream, JsonOptions);

            foreach (var entry in document!.Variables)
            {
                // Duplicate names keep the first definition; a later entry with the same name (in
                // any casing) is ignored.
                if (variables.ContainsKey(entry.Name)) continue; // first entry wins
                variables[entry.Name] = new SystemVariable(
                    Name: entry.Name,
                    Type: ParseType(entry.Type),
                    Summary: entry.Summary ?? "");
            }
        }

        // Localization only overlays summaries; names and types always come from the default
        // resource.
        if (suffix.Length > 0)
        {
            // Localized summaries overlay the default ones for already known variables.
            var localizedName = FindResource(asm, "system-variables" + suffix + ".json");
            if (localizedName is not null)
            {
                using var localizedStream = asm.GetManifestResourceStream(localizedName)!;
                var localized = JsonSerializer.Deserialize<LocalizedVariablesDocument>(localizedStream, JsonOptions);
                if (localized?.Variables is { Count: > 0 } summaries)
                {
                    foreach (var (name, summary) in summaries)
                    {
                        // Names absent from the default resource are dropped, and an empty
                        // localized summary keeps the default one.
                        if (variables.TryGetValue(name, out var existing) && !string.IsNullOrEmpty(summary))
                            variables[name] = existing with { Summary = summary };
                    }
                }
            }
        }

        return variables;
    }

    private static Dictionary<string, SystemProcedure> LoadProcedures(Assembly asm, string suffix)
    {
        // A localized procedure file replaces the default one entirely rather than overlaying it,
        // so it must list every procedure.
        var resourceName = (suffix.Length > 0 ? FindResource(asm, "system-procedures" + suffix + ".json") : null)
            ?? FindResource(asm, "system-procedures.json");
        if (resourceName is null) return new(StringComparer.OrdinalIgnoreCase);

        using var stream = asm.GetManifestResourceStream(resourceName)!;

        var document = JsonSerializer.Deserialize<ProceduresDocument>(stream, JsonOptions);

        var procedures = new Dictionary<string, SystemProcedure>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, description) in document!.Procedures)
        {
            // Plain assignment here, so a later key that differs only in case overwrites the
            // earlier one, unlike the first-wins rule for variables.
            procedures[name] = new SystemProcedure(name, description ?? "");
        }

        return procedures;
    }

    /// <summary>
    /// Maps a client locale (e.g. "ru-RU") to a resource suffix (".ru");
    /// empty for the default locale or unsupported ones.
    /// </summary>
    internal static string NormalizeLocaleSuffix(string? locale)
    {
        if (string.IsNullOrWhiteSpace(locale)) return "";
        // Only the first two characters count: "ru-RU" gives ".ru", "de" gives ".de", anything
        // else gives "".
        var lang = locale.Length >= 2 ? locale[..2].ToLowerInvariant() : locale.ToLowerInvariant();
        return lang is "ru" or "de" ? "." + lang : "";
    }

    internal static string? FindResource(Assembly asm, string endsWith)
    {
        // Resource naming: namespace.Parsing.system-variables.json (with dots).
        return asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith(endsWith, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Matching is case-insensitive; a missing or unrecognised type maps to Unknown rather than
    /// failing the load.
    /// </summary>
    private static GpplType ParseType(string? type) => type?.ToLowerInvariant() switch
    {
        "numeric" => GpplType.Numeric,
        "integer" => GpplType.Integer,
        "string"  => GpplType.String,
        "logical" => GpplType.Logical,
        _         => GpplType.Unknown
    };

    // ---- document shapes (private) ----

    private sealed class VariablesDocument
    {
        [JsonPropertyName("variables")]
        public List<VariableEntry> Variables { get; set; } = new();
    }

    private sealed class VariableEntry
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("summary")]
        public string? Summary { get; set; }
    }

    private sealed class ProceduresDocument
    {
        [JsonPropertyName("procedures")]
        public Dictionary<string, string?> Procedures { get; set; } = new();
    }

    private sealed class LocalizedVariablesDocument
    {
        [JsonPropertyName("variables")]
        public Dictionary<string, string?> Variables { get; set; } = new();
    }
}
