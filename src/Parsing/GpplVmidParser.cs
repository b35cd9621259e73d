using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using IxraRix.GPPL.Server.Logging;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Category of a parameter defined in the .vmid file.
/// </summary>
public enum GpplVmidCategory
{
    /// <summary>Machine parameter (MachineParams).</summary>
    MachineParam,
    /// <summary>Job parameter (JobParams).</summary>
    JobParam,
    /// <summary>Drill cycle parameter (CycleParams).</summary>
    DrillCycleParam,
}

/// <summary>
/// Variable defined externally in the .vmid file (machine/job/cycle parameters).
/// Used to recognise GppName references in .gpp code.
/// </summary>
/// <param name="GppName">Name as used in GPPL, e.g. <c>SubSpdStand</c>.</param>
/// <param name="Type">Parsed GPPL type (Logical / String / Numeric / Integer).</param>
/// <param name="GuiName">Name in the GUI (for diagnostic messages).</param>
/// <param name="Description">Brief description from the machine configuration.</param>
/// <param name="Category">Parameter category.</param>
public sealed record GpplVmidVariable(
    string GppName,
    GpplType Type,
    string? GuiName,
    string? Description,
    GpplVmidCategory Category);

/// <summary>
/// Safe and sandboxed parser for IxraRix .vmid files, which classify parameters
/// (machine/job/cycle). Client-supplied paths; any error leads to a null return, not a crash.
/// </summary>
public static class GpplVmidParser
{
    /// <summary>Maximum vmid file size in bytes (10 MB — do not load arbitrarily large input).</summary>
    private const long MaxVmidFileSize = 10 * 1024 * 1024;

    /// <summary>
    /// Safe XML settings: DTD prohibited, no external resolution
    /// (protection against XXE / Billion Laughs), only local files.
    /// </summary>
    private static readonly XmlReaderSettings SafeXmlSettings = new()
    {
        DtdProcessing = DtdProcessing.Prohibit,
        XmlResolver = null,
        MaxCharactersFromEntities = 0,
        MaxCharactersInDocument = MaxVmidFileSize,
        IgnoreComments = true,
        IgnoreProcessingInstructions = true,
        CloseInput = true,
    };

    /// <summary>
    /// Parses the .vmid file at the given path and returns the list of declared parameters.
    /// Returns null if the file does not exist, is corrupted, or exceeds the size limit.
    /// </summary>
    public static IReadOnlyList<GpplVmidVariable>? TryParse(string vmidPath, ILogger? logger = null)
    {
        try
        {
            // Sandbox: vmidPath comes from the client; validate file existence
            // on our own and check size before loading (protects against arbitrarily large input).
            using var fs = new FileStream(vmidPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan);
            // The size is checked before any XML is read; MaxCharactersInDocument below bounds the
            // parsed text as well.
            if (fs.Length > MaxVmidFileSize)
            {
                logger?.LogWarning("[vmid] Skipping {Path}: too large ({Size} bytes, limit {Limit})", LogDataMasking.MaskPath(vmidPath), fs.Length, MaxVmidFileSize);
                return null;
            }

            using var xmlReader = XmlReader.Create(fs, SafeXmlSettings);
            // Reads the whole document into memory; the size check above keeps that bounded.
            var doc = XDocument.Load(xmlReader, LoadOptions.None);
            var root = doc.Root;
            if (root is null) return null;

            var result = new List<GpplVmidVariable>();

            // Only Param elements directly under MachineParams or CycleParams are kept; others are
            // skipped by GetCategory.
            foreach (var param in root.Descendants("Param"))
            {
                var gppName = param.Attribute("GppName")?.Value;
                // Entries without a usable GppName are skipped, since code cannot reference them.
                if (string.IsNullOrWhiteSpace(gppName)) continue;

                var category = GetCategory(param);
                if (category is null) continue;

                var type = ParseValueType(param.Attribute("ValueType")?.Value);
                var guiName = param.Attribute("GuiName")?.Value;
                var description = param.Attribute("Description")?.Value;

                // Duplicate GppNames are not merged; the list can hold the same name more than
                // once.
                result.Add(new GpplVmidVariable(gppName, type, guiName, description, category.Value));
            }

            // ParamJobs — top-level job parameters.
            foreach (var jobParam in root.Descendants("ParamJobs"))
            {
                var gppName = jobParam.Attribute("GppName")?.Value;
                if (string.IsNullOrWhiteSpace(gppName)) continue;

                var type = ParseValueType(jobParam.Attribute("ValueType")?.Value);
                var guiName = jobParam.Attribute("GuiName")?.Value;
                var description = jobParam.Attribute("Description")?.Value;

                result.Add(new GpplVmidVariable(gppName, type, guiName, description, GpplVmidCategory.JobParam));
            }

            logger?.LogInformation("[vmid] Parsed {Path}: {Count} variables", LogDataMasking.MaskPath(vmidPath), result.Count);
            return result;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        catch (Exception ex)
        {
            logger?.LogWarning(ex, "[vmid] Failed to parse {Path}", LogDataMasking.MaskPath(vmidPath));
            return null;
        }
    }

    /// <summary>
    /// Builds the .vmid file path for a given .gpp file path.
    /// Example: <c>C:\Path\Macro.gpp</c> → <c>C:\Path\Macro.vmid</c>.
    /// </summary>
    public static string? ResolveVmidPath(string gppFileUri)
    {
        string? localPath;
        try
        {
            // Only the file scheme with a local (non-UNC) path is accepted:
            // a network host would otherwise be contacted when the file is probed.
            // Uri.LocalPath handles the Windows /C:/ form and unescaping.
            var uri = new Uri(gppFileUri);
            // UNC or non-file URIs give null, so no network path is ever probed.
            localPath = uri.IsFile && !uri.IsUnc ? uri.LocalPath : null;
        }
        catch
        {
            return null;
        }

        if (localPath is null) return null;

        var dir = Path.GetDirectoryName(localPath);
        var name = Path.GetFileNameWithoutExtension(localPath);
        // A root path has no directory, so no vmid path is produced for it.
        if (dir is null || name is null) return null;

        return Path.Combine(dir, name + ".vmid");
    }

    /// <summary>
    /// ValueType is a numeric code in the file; any other value, or none, gives Unknown.
    /// </summary>
    private static GpplType ParseValueType(string? valueType) => valueType switch
    {
        "1" => GpplType.Logical,
        "2" => GpplType.String,
        "3" => GpplType.Numeric,
        "4" => GpplType.Integer,
        _ => GpplType.Unknown,
    };

    // Category is derived from the element structure:
    // - element inside MachineParams → MachineParam
    // - element inside CycleParams   → DrillCycleParam
    // - ParamJobs elements           → JobParam (handled separately)
    private static GpplVmidCategory? GetCategory(XElement param)
    {
        var parent = param.Parent;
        if (parent is null) return null;

        if (parent.Name.LocalName == "MachineParams")
            return GpplVmidCategory.MachineParam;

        if (parent.Name.LocalName == "CycleParams")
            return GpplVmidCategory.DrillCycleParam;

        return null;
    }
}
