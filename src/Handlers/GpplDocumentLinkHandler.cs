/*
 * Produces document links for include statements. It takes the cached parse tree, scans the root's
 * direct children for include nodes, and pulls the quoted file name out of each. A name is kept
 * only if it is a bare file name, resolves inside the including file's directory, and exists on
 * disk. Existence checks go through a per-instance dictionary whose entries expire after a short
 * TTL, so repeated requests while editing do not hit the file system every time. Links are
 * returned fully built, so the resolve request just echoes them back.
 */
using Antlr4.Runtime.Tree;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// textDocument/documentLink — turns the file name of each top-level include
/// statement into a link to that file.
///
/// We only walk `IncludingContext` parse-tree nodes, lift their string
/// constant, and emit a link if the named file lies in the including file's
/// directory and exists on disk.
/// </summary>
internal sealed class GpplDocumentLinkHandler : DocumentLinkHandlerBase
{
    // Short-lived per-path cache of File.Exists() results.
    private static readonly System.TimeSpan ExistsCacheTtl = System.TimeSpan.FromSeconds(5);
    /// <summary>
    /// Keyed by full path, ignoring case; each value holds the last File.Exists answer and the UTC
    /// time after which it must be checked again. The concurrent dictionary lets overlapping
    /// requests read and update it without a lock.
    /// </summary>
    private readonly ConcurrentDictionary<string, (bool exists, DateTime expiresUtc)> _existsCache
        = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Counts only real disk checks, not cache hits; it is incremented with Interlocked so
    /// concurrent increments are not lost.
    /// </summary>
    internal int FileExistsChecks => _fileExistsChecks; private int _fileExistsChecks;

    private readonly ILogger<GpplDocumentLinkHandler> _logger;
    private readonly GpplParseTreeCache _cache;

    public GpplDocumentLinkHandler(
        ILogger<GpplDocumentLinkHandler> logger,
        GpplParseTreeCache cache)
    {
        _logger = logger;
        _cache = cache;
    }

    protected override DocumentLinkRegistrationOptions CreateRegistrationOptions(
        DocumentLinkCapability capability,
        ClientCapabilities clientCapabilities)
    {
        return new DocumentLinkRegistrationOptions
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            ResolveProvider = false
        };
    }

    public override Task<DocumentLinkContainer?> Handle(
        DocumentLinkParams request,
        CancellationToken ct)
    {
        var uri = request.TextDocument.Uri;
        _logger.LogDebug("DocumentLink for {Uri}", uri);

        var analysis = _cache.GetAnalysis(uri.ToString());
        var tree = analysis?.Snapshot.Tree;
        // A document with no cached analysis or no parse tree gets null, not an empty link list.
        if (tree == null) return Task.FromResult<DocumentLinkContainer?>(null);

        // URIs that are not file paths, or paths without a directory part, produce no links at
        // all.
        var directory = TryGetDirectory(uri);
        if (directory == null) return Task.FromResult<DocumentLinkContainer?>(null);

        var links = new List<DocumentLink>();
        foreach (var inc in EnumerateIncludes(tree))
        {
            var link = TryBuildLink(inc, directory);
            if (link != null) links.Add(link);
        }
        _logger.LogDebug(
            "DocumentLink: produced {Count} link(s) for {Uri}",
            links.Count,
            uri);
        return Task.FromResult<DocumentLinkContainer?>(new DocumentLinkContainer(links));
    }

    /// <summary>
    /// Links are complete when first returned and ResolveProvider is false, so a resolve request
    /// gets the same link back unchanged.
    /// </summary>
    public override Task<DocumentLink> Handle(
        DocumentLink request,
        CancellationToken ct)
        => Task.FromResult(request);

    // ----- Anchor enumeration ---------------------------------------------
    private static IEnumerable<GPPLParser.IncludingContext> EnumerateIncludes(GPPLParser.PostContext tree)
    {
        // Only direct children of the root are checked, so an include statement nested deeper in
        // the tree gets no link.
        for (var i = 0; i < tree.ChildCount; i++)
        {
            if (tree.GetChild(i) is GPPLParser.IncludingContext c)
            {
                yield return c;
            }
        }
    }

    // ----- Per-include → DocumentLink conversion --------------------------
    private DocumentLink? TryBuildLink(GPPLParser.IncludingContext inc, string currentDir)
    {
        var strCtx = inc.stringConstant();
        if (strCtx == null) return null;

        // The stringConstant rule wraps a STRING token. We extract the raw
        // text from its first terminal child.
        ITerminalNode? strToken = null;
        for (var i = 0; i < strCtx.ChildCount; i++)
        {
            if (strCtx.GetChild(i) is ITerminalNode t) { strToken = t; break; }
        }
        // A string constant without any terminal child yields no link.
        if (strToken == null) return null;

        var raw = strToken.GetText();
        // The raw text must hold at least the two delimiter characters; a 10-character raw token
        // leaves an 8-character file name.
        if (raw.Length < 2) return null;
        var fileName = raw[1..^1];   // strip one char from each end
        if (string.IsNullOrWhiteSpace(fileName)) return null;
        if (!IsSafeIncludeName(fileName)) return null;

        string fullPath;
        // Any exception while combining or normalising an unusual name drops just this link
        // instead of failing the whole request.
        try { fullPath = Path.GetFullPath(Path.Combine(currentDir, fileName)); }
        catch { return null; }

        // Reject anything that ends up outside the including file's directory.
        var prefix = Path.GetFullPath(currentDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // The trailing separator on the prefix stops a sibling directory from matching: with
        // currentDir C:\proj the prefix is C:\proj\, so C:\proj2\a.gppl is rejected. The
        // comparison ignores case.
        if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
        if (!FileExistsCached(fullPath)) return null;

        // Convert STRING token position to LSP coordinates.
        var antlrToken = strToken.Symbol;
        var line = antlrToken.Line - 1;
        var col = antlrToken.Column;
        var endLine = line;
        var endCol = col + raw.Length;

        var range = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(line, col, endLine, endCol);
        return new DocumentLink
        {
            Range = range,
            Target = DocumentUri.FromFileSystemPath(fullPath),
            Tooltip = fullPath
        };
    }

    private bool FileExistsCached(string path)
    {
        var now = DateTime.UtcNow;
        // A cached answer is used only while its expiry is strictly in the future; at or past that
        // instant the disk is checked again.
        if (_existsCache.TryGetValue(path, out var cached) && cached.expiresUtc > now)
        {
            return cached.exists;
        }
        var exists = System.IO.File.Exists(path);
        System.Threading.Interlocked.Increment(ref _fileExistsChecks);
        // Replaces any stale entry for this path with a fresh result that expires ExistsCacheTtl
        // from now.
        _existsCache[path] = (exists, now + ExistsCacheTtl);
        foreach (var kv in _existsCache)  // cheap sweep; cache rarely exceeds a few entries
        {
            // The sweep runs only on cache misses. Enumerating a ConcurrentDictionary tolerates
            // other threads changing it at the same time.
            if (kv.Value.expiresUtc <= now)
            {
                // The key-and-value overload removes the entry only if it still holds this exact
                // expired value, so an entry that another request has just refreshed survives.
                _existsCache.TryRemove(kv);
            }
        }
        return exists;
    }

    private static bool IsSafeIncludeName(string s)
    {
        // Refusing every separator limits links to bare names in the same directory, which also
        // blocks relative climbs such as ../x.
        if (s.Contains('/') || s.Contains('\\')) return false;
        // Catches rooted forms that contain no separator, such as a drive-relative name.
        if (Path.IsPathRooted(s))                return false;
        if (s is "." or "..")                    return false;
        // Names containing characters the platform does not allow in file names are refused here
        // rather than left to fail later in Path calls.
        if (s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
        return true;
    }

    // ----- Helpers ---------------------------------------------------------
    private static string? TryGetDirectory(DocumentUri uri)
    {
        try
        {
            // If converting the URI throws or yields an empty path, the catch and the emptiness
            // check both make the method return null.
            var local = uri.GetFileSystemPath();
            if (string.IsNullOrEmpty(local)) return null;
            var directory = Path.GetDirectoryName(local);
            return string.IsNullOrEmpty(directory) ? null : directory;
        }
        catch
        {
            return null;
        }
    }
}
