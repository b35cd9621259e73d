/*
 * Records holding the outcome of a rename across several documents: a status, an optional
 * workspace edit, an optional reject reason, and the occurrences that were skipped.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace IxraRix.GPPL.Server.Pro;

/// <summary>
/// Identifies a skipped spot by document and line only, with no column.
/// </summary>
public sealed record MultiFileRenameSkippedOccurrence(DocumentUri File, int Line);

/// <summary>
/// Edit, RejectReason and SkippedWarning are nullable, but SkippedOccurrences is not.
/// </summary>
public sealed record MultiFileRenameResult(MultiFileRenameStatus Status,
                                           WorkspaceEdit? Edit,
                                           string? RejectReason,
                                           IReadOnlyList<MultiFileRenameSkippedOccurrence> SkippedOccurrences,
                                           string? SkippedWarning);
