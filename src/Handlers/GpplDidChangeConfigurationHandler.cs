using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using IxraRix.GPPL.Server.Parsing;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Handler for workspace/didChangeConfiguration notifications.
/// Applies workspace-scan settings and detects changes to <c>gppl.encoding</c>, which
/// trigger a re-publish of diagnostics for every open document.
/// </summary>
internal sealed class GpplDidChangeConfigurationHandler : DidChangeConfigurationHandlerBase
{
    private readonly ILogger<GpplDidChangeConfigurationHandler> _logger;
    private readonly GpplServerSettings _settings;
    private readonly GpplTextDocumentSyncHandler _syncHandler;
    private readonly GpplDocumentAnalysisEvents _analysisEvents;

    public GpplDidChangeConfigurationHandler(
        ILogger<GpplDidChangeConfigurationHandler> logger,
        GpplServerSettings settings,
        GpplTextDocumentSyncHandler syncHandler,
        GpplDocumentAnalysisEvents analysisEvents
    )
    {
        _logger = logger;
        _settings = settings;
        _syncHandler = syncHandler;
        _analysisEvents = analysisEvents;
    }

    public override async Task<Unit> Handle(
        DidChangeConfigurationParams request,
        CancellationToken cancellationToken
    )
    {
        // Workspace-scan settings (excludeGlobs / maxFiles), under "ixrarix-gppl.workspace".
        // Read independently of the `encoding` check below, so a client that only changes the
        // workspace section is honoured rather than short-circuited.
        ApplyWorkspaceSettings(request.Settings);

        // Encoding is handled after the workspace section, and its absence only ends processing of
        // the encoding part; workspace changes were already applied.
        var newEncoding = ExtractEncoding(request.Settings);
        if (newEncoding is null)
        {
            _logger.LogDebug("didChangeConfiguration: encoding not present in payload, ignoring");
            return Unit.Value;
        }

        var currentEncoding = _settings.EncodingName;
        // The comparison ignores case, so changing only the case of the encoding name does not
        // trigger a republish.
        if (string.Equals(currentEncoding, newEncoding, StringComparison.OrdinalIgnoreCase))
            return Unit.Value;

        // The new encoding is stored before republishing so the re-analysis reads documents with
        // it.
        _settings.EncodingName = newEncoding;
        _logger.LogInformation(
            "gppl.encoding changed: {Old} -> {New}, republishing diagnostics",
            currentEncoding,
            newEncoding
        );

        // The republish is awaited before the event is raised, so listeners see diagnostics
        // already computed under the new encoding.
        await _syncHandler.RepublishAllDiagnosticsAsync().ConfigureAwait(false);

        // Notify dependent services of the encoding change.
        _analysisEvents.PublishEncodingChanged(
            newEncoding,
            _syncHandler.GetOpenDocumentUrisSnapshot()
        );

        return Unit.Value;
    }

    /// <summary>
    /// Reads the encoding either from the top level of the payload or from its
    /// <c>gppl</c> section.
    /// </summary>
    private static string? ExtractEncoding(object? settings)
    {
        if (settings is null)
            return null;

        // Newtonsoft.Json.Linq.JToken - the runtime shape the client's payload arrives in.
        if (settings is JToken jt)
        {
            // A top-level "encoding" wins over a nested "gppl.encoding"; an empty string at either
            // place counts as absent.
            var encoding = jt["encoding"]?.Value<string>();
            if (!string.IsNullOrEmpty(encoding))
                return encoding;

            var nested = jt["gppl"]?["encoding"]?.Value<string>();
            if (!string.IsNullOrEmpty(nested))
                return nested;
        }

        return null;
    }

    /// <summary>
    /// Applies the workspace-scan settings (<c>workspace.excludeGlobs</c>,
    /// <c>workspace.maxFiles</c>) from a <c>workspace/didChangeConfiguration</c> payload.
    /// No-op when the section is absent or a value matches the current setting; bad values
    /// are ignored, so the current settings stay in force.
    /// </summary>
    private void ApplyWorkspaceSettings(object? settings)
    {
        if (settings is not JToken jt)
            return;

        // The section is looked up by the literal key "ixrarix-gppl.workspace" as a single property
        // name, not as a nested path.
        var section = jt["ixrarix-gppl.workspace"];
        if (section is null)
            return;

        // Only positive integers are accepted; zero, negatives, null or a non-numeric value leave
        // the current limit unchanged.
        if (int.TryParse(section["maxFiles"]?.ToString(), out var max) && max > 0 && max != _settings.WorkspaceMaxFiles)
        {
            _logger.LogInformation(
                "workspace.maxFiles changed: {Old} -> {New}",
                _settings.WorkspaceMaxFiles,
                max
            );
            _settings.WorkspaceMaxFiles = max;
        }

        if (section["excludeGlobs"] is JArray globs)
        {
            // Null and blank entries are dropped; an array reduced to nothing this way is ignored
            // rather than clearing the existing patterns.
            var patterns = globs
                .Values<string>()
                .OfType<string>()
                .Where(static g => !string.IsNullOrWhiteSpace(g))
                .ToArray();
            // The sequence comparison is order-sensitive, so the same patterns in a different
            // order count as a change.
            if (patterns.Length > 0 && !patterns.SequenceEqual(_settings.WorkspaceExcludeGlobs))
            {
                _logger.LogInformation("workspace.excludeGlobs changed: {Count} patterns", patterns.Length);
                _settings.WorkspaceExcludeGlobs = patterns;
            }
        }
    }
}
