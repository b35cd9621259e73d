namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Source partition of a VMID catalogue entry: machine parameters,
/// drill-cycle parameters or job parameters.
/// </summary>
public enum GpplVmidCategory
{
    /// <summary>
    /// Each catalogue entry belongs to exactly one of these partitions.
    /// </summary>
    MachineParam,
    DrillCycleParam,
    JobParam,
}
