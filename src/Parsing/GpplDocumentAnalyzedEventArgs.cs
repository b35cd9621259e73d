/*
 * Event payload pairing a document URI string with its GpplDocumentAnalysis, both fixed at
 * construction and read-only.
 */
namespace IxraRix.GPPL.Server.Parsing;

public sealed class GpplDocumentAnalyzedEventArgs(string uri, GpplDocumentAnalysis analysis)
    : EventArgs
{
    public string Uri { get; } = uri;
    
    public GpplDocumentAnalysis Analysis { get; } = analysis;
}
