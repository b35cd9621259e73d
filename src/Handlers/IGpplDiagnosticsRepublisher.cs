using OmniSharp.Extensions.LanguageServer.Protocol;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Re-triggers the diagnostics pipeline so updated diagnostics reach
/// the client.
/// </summary>
public interface IGpplDiagnosticsRepublisher
{
    /// <summary>Re-publishes diagnostics for the supplied documents.</summary>
    Task RepublishDiagnosticsAsync(IEnumerable<DocumentUri> uris);

    /// <summary>Re-analyses the supplied document and publishes its
    /// diagnostics.</summary>
    Task ReanalyzeAndRepublishAsync(DocumentUri uri);
}
