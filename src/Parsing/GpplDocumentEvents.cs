/*
 * Broadcasts two kinds of notifications to whatever handlers are subscribed: a finished document
 * analysis and a change of the configured text encoding. Both publish methods copy the event
 * delegate and build one event-args object that every handler shares. Each handler is then called
 * in turn inside its own try block, so a throwing handler is logged and the handlers after it
 * still run.
 */
namespace IxraRix.GPPL.Server.Parsing;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using IxraRix.GPPL.Server.Logging;

/// <summary>
/// Carries the new encoding name and the URIs of the documents open at that moment; the collection
/// is stored as passed, not copied.
/// </summary>
public sealed class GpplEncodingChangedEventArgs : EventArgs
{
    public GpplEncodingChangedEventArgs(string encodingName, IReadOnlyCollection<string> openDocumentUris)
    {
        EncodingName = encodingName;
        OpenDocumentUris = openDocumentUris;
    }

    public string EncodingName { get; }

    public IReadOnlyCollection<string> OpenDocumentUris { get; }
}

public sealed class GpplDocumentAnalysisEvents
{
    private readonly ILogger<GpplDocumentAnalysisEvents> _logger;

    public GpplDocumentAnalysisEvents(ILogger<GpplDocumentAnalysisEvents>? logger = null)
    {
        // Falls back to a no-op logger, so handler failures go unrecorded when no logger is
        // injected.
        _logger = logger ?? NullLogger<GpplDocumentAnalysisEvents>.Instance;
    }

    public event EventHandler<GpplDocumentAnalyzedEventArgs>? DocumentAnalyzed;
    public event EventHandler<GpplEncodingChangedEventArgs>? EncodingChanged;

    public void PublishEncodingChanged(string encodingName, IReadOnlyCollection<string> openDocumentUris)
    {
        // Reading the event into a local first means a handler removed between the null check and
        // the loop can't cause a null dereference.
        var handler = EncodingChanged;
        if (handler is null)
        {
            return;
        }

        var e = new GpplEncodingChangedEventArgs(encodingName, openDocumentUris);
        // Invoking the multicast delegate directly would stop at the first throwing handler, so
        // its invocation list is walked one handler at a time.
        foreach (EventHandler<GpplEncodingChangedEventArgs> subscriber in handler.GetInvocationList())
        {
            try
            {
                subscriber(this, e);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EncodingChanged subscriber failed");
            }
        }
    }

    public void Publish(string uri, GpplDocumentAnalysis analysis)
    {
        var handler = DocumentAnalyzed;
        if (handler is null)
        {
            return;
        }

        var e = new GpplDocumentAnalyzedEventArgs(uri, analysis);
        foreach (EventHandler<GpplDocumentAnalyzedEventArgs> subscriber in handler.GetInvocationList())
        {
            try
            {
                subscriber(this, e);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so Publish returns normally whatever the handlers
                // do.
                _logger.LogError(ex, "DocumentAnalyzed subscriber failed for {Uri}", LogDataMasking.MaskPath(uri));
            }
        }
    }
}
