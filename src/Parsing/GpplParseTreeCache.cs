using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Logging;
using IxraRix.GPPL.Server.Pro;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace IxraRix.GPPL.Server.Parsing;

/// <summary>
/// Thread-safe cache for parsed GPPL document analyses.
/// Parses post files and stores the tree + token stream for each open document.
/// </summary>
public sealed class GpplParseTreeCache
{
    private readonly ConcurrentDictionary<string, GpplDocumentAnalysis> _cache = new();
    private readonly ConcurrentDictionary<string, VmidCacheEntry> _vmidCache = new(StringComparer.OrdinalIgnoreCase);
    private readonly GpplParserService _parser;
    private readonly GpplLocaleHolder _localeHolder;
    private readonly ILogger<GpplParseTreeCache> _logger;
    private readonly IProFeatureProvider? _proFeatures;
    /// <summary>
    /// Updated with Interlocked and read with Volatile because updates may run on several threads.
    /// </summary>
    private int _vmidDiskReads;

    public GpplParseTreeCache(GpplParserService parser, GpplLocaleHolder localeHolder, ILogger<GpplParseTreeCache>? logger = null, IProFeatureProvider? proFeatures = null)
    {
        _parser = parser;
        _localeHolder = localeHolder;
        _logger = logger ?? NullLogger<GpplParseTreeCache>.Instance;
        _proFeatures = proFeatures;
    }

    /// <summary>
    /// Full document update: snapshot + symbol table + cross-procedure region diagnostics (GPPL2009).
    /// </summary>
    /// <remarks>
    /// <para>
    /// If <paramref name="forceOverwrite"/> is <c>false</c> (default) and the cache already holds an
    /// analysis with a newer version than <paramref name="version"/>, the update is rejected and the
    /// cached analysis is returned unchanged.
    /// </para>
    /// <para>
    /// If <paramref name="forceOverwrite"/> is <c>true</c>, the version guard is bypassed and the new
    /// analysis is stored unconditionally.
    /// </para>
    /// </remarks>
    public GpplDocumentAnalysis UpdateDocument(string uri, string text, int? version = null, bool forceOverwrite = false)
    {
        // The early version check only avoids wasted parsing; Store repeats the check atomically
        // because another update may land while this one is parsing.
        if (!forceOverwrite && version is { } v && _cache.TryGetValue(uri, out var existing) && IsOutOfOrder(existing.Version, v))
        {
            _logger.LogInformation("[cache] Rejected out-of-order update for {Uri}: version {Version} < cached {CachedVersion}",
                LogDataMasking.MaskPath(uri), version, existing.Version);
            return existing;
        }

        var sw = Stopwatch.StartNew();

        var limitsViolation = GpplDocumentLimits.Check(text, _localeHolder.L10n);
        if (limitsViolation is not null)
        {
            sw.Stop();
            _logger.LogWarning("[limits] Rejected {Uri}: code={Code} chars={Chars} prescan={Ms}ms",
                LogDataMasking.MaskPath(uri),
                limitsViolation.Code?.String,
                text.Length,
                sw.Elapsed.TotalMilliseconds.ToString("F2"));
            var rejected = new GpplDocumentAnalysis(
                new GpplDocumentSnapshot(null, null, text, new[] { limitsViolation }),
                SymbolTable: null,
                LimitDiagnostic: limitsViolation,
                Version: version);
            // An oversized document is still stored, under the same version guard, so the limits
            // diagnostic is reported and older content is replaced.
            return Store(uri, rejected, forceOverwrite);
        }

        var parseSw = Stopwatch.StartNew();
        var result = _parser.Parse(text);
        parseSw.Stop();

        IReadOnlyList<Antlr4.Runtime.IToken>? tokens = null;
        if (result.TokenStream is not null)
        {
            // Fill forces the lexer to produce every token so that GetTokens returns the whole
            // document rather than only what the parser consumed.
            result.TokenStream.Fill();
            tokens = (IReadOnlyList<Antlr4.Runtime.IToken>)result.TokenStream.GetTokens();
        }

        var snapshot = new GpplDocumentSnapshot(result.Tree, tokens, text, result.Diagnostics);

        var symTableSw = Stopwatch.StartNew();
        GpplSymbolTable? symbolTable = null;
        if (result.Tree is not null)
        {
            try
            {
                var vmidVars = ResolveVmidVariables(uri);
                var builder = new GpplSymbolTableBuilder(
                    _localeHolder.Catalog, _localeHolder.L10n, vmidVars, _localeHolder.Builtins, _proFeatures,
                    OmniSharp.Extensions.LanguageServer.Protocol.DocumentUri.Parse(uri, strict: false));
                symbolTable = builder.Build(result.Tree);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "[symbols] Failed to build symbol table for {Uri}; caching snapshot without symbol table",
                    LogDataMasking.MaskPath(uri));
                // A symbol-table failure degrades to a snapshot without symbols; region-crossing
                // diagnostics are then skipped, because they need the procedure lookup.
                symbolTable = null;
            }
        }
        symTableSw.Stop();

        IReadOnlyList<Diagnostic>? crossingDiagnostics = null;
        if (symbolTable is not null)
        {
            var computed = GpplRegionAnalyzer.CollectCrossingDiagnostics(snapshot.Lines, symbolTable, _localeHolder.L10n);
            // An empty result is stored as null rather than an empty list.
            crossingDiagnostics = computed.Count > 0 ? computed : null;
        }

        var analysis = new GpplDocumentAnalysis(snapshot, symbolTable, Version: version,
            RegionDiagnostics: crossingDiagnostics);

        var stored = Store(uri, analysis, forceOverwrite);

        sw.Stop();
        // Counts newline characters plus one; for example, "a\nb\n" gives 3. Used for logging
        // only.
        int lineCount = 1;
        for (int i = 0; i < text.Length; i++)
            if (text[i] == '\n') lineCount++;

        _logger.LogInformation(
            "[perf] UpdateDocument uri={Uri} lines={Lines} bytes={Bytes} parse={ParseMs}ms symbolTable={StMs}ms total={TotalMs}ms",
            LogDataMasking.MaskPath(uri), lineCount, text.Length,
            parseSw.Elapsed.TotalMilliseconds.ToString("F2"),
            symTableSw.Elapsed.TotalMilliseconds.ToString("F2"),
            sw.Elapsed.TotalMilliseconds.ToString("F2"));

        return stored;
    }

    /// <summary>Stores the analysis with optional out-of-order guard. Returns the version actually cached for <paramref name="uri"/>.</summary>
    private GpplDocumentAnalysis Store(string uri, GpplDocumentAnalysis analysis, bool forceOverwrite)
    {
        // AddOrUpdate keeps the older entry when the incoming version is lower, so concurrent
        // updates finishing in any order still leave the highest version cached. Equal versions
        // overwrite.
        var stored = _cache.AddOrUpdate(uri, analysis, (_, old) =>
            !forceOverwrite && IsOutOfOrder(old.Version, analysis.Version) ? old : analysis);

        // Reference equality tells whether this call's analysis won; any other result means a
        // newer version was already cached.
        if (ReferenceEquals(stored, analysis))
        {
            return analysis;
        }

        _logger.LogInformation("[cache] Rejected out-of-order update for {Uri}: version {Version} < cached {CachedVersion}",
            LogDataMasking.MaskPath(uri), analysis.Version, stored.Version);

        return stored;
    }

    /// <summary>
    /// Returns true when <paramref name="incomingVersion"/> is strictly older than the cached analysis. When either
    /// version is unknown, the update is treated as in-order to keep tests and direct/internal callers working.
    /// </summary>
    private static bool IsOutOfOrder(int? cachedVersion, int? incomingVersion)
        => incomingVersion.HasValue && cachedVersion.HasValue && incomingVersion.Value < cachedVersion.Value;

    /// <summary>Gets the cached analysis for a document, or null.</summary>
    public GpplDocumentAnalysis? GetAnalysis(string uri)
    {
        _cache.TryGetValue(uri, out var analysis);
        return analysis;
    }

    /// <summary>
    /// Re-runs full document analysis (including symbol table) for a cached document from its cached text.
    /// Returns the new analysis, or null if the document is not in the cache or a newer version was stored meanwhile.
    /// </summary>
    public GpplDocumentAnalysis? ReanalyzeDocument(string uri)
    {
        var existing = GetAnalysis(uri);
        if (existing is null)
        {
            _logger.LogDebug("[cache] Reanalyze skipped for {Uri}: document not in cache", LogDataMasking.MaskPath(uri));
            return null;
        }
        var text = existing.Snapshot.Text;
        var priorVersion = existing.Version;
        var reparsed = UpdateDocument(uri, text, priorVersion);
        // UpdateDocument returns the cached analysis when it rejects the reparse, so a higher
        // returned version shows that a newer edit arrived first and this result is discarded.
        if (priorVersion is { } old && reparsed.Version is { } newer && newer > old)
        {
            _logger.LogDebug("[cache] Reanalyze for {Uri} raced with newer version {New} (was {Old}); skipped", LogDataMasking.MaskPath(uri), reparsed.Version, old);
            return null;
        }
        return reparsed;
    }

    /// <summary>All URIs currently in the cache (for bulk reanalysis).</summary>
    public IReadOnlyCollection<string> OpenDocumentUris => _cache.Keys.ToArray();

    /// <summary>Removes a document from the cache (on document close).</summary>
    public void RemoveDocument(string uri)
    {
        _cache.TryRemove(uri, out _);
        // The variable-definition entry is keyed by the resolved path, so it is dropped together
        // with the document. Another open document that maps to the same path will read it from
        // disk again.
        var vmidPath = GpplVmidParser.ResolveVmidPath(uri);
        if (vmidPath is not null)
            _vmidCache.TryRemove(vmidPath, out _);
    }

    internal int VmidCacheCount => _vmidCache.Count;
    internal int VmidDiskReads => Volatile.Read(ref _vmidDiskReads);

    private IReadOnlyList<GpplVmidVariable>? ResolveVmidVariables(string uri)
    {
        var vmidPath = GpplVmidParser.ResolveVmidPath(uri);
        if (vmidPath is null)
            return null;

        var fileExists = File.Exists(vmidPath);
        var lastWrite = fileExists ? File.GetLastWriteTimeUtc(vmidPath) : DateTime.MinValue;

        // A cached entry is reused only while the file's last-write time is unchanged. A missing
        // file is cached under DateTime.MinValue, so it is not re-read until the file appears.
        if (_vmidCache.TryGetValue(vmidPath, out var cached) &&
            cached.LastWriteUtc == lastWrite)
            return cached.Variables;

        IReadOnlyList<GpplVmidVariable>? variables = null;
        if (fileExists)
        {
            Interlocked.Increment(ref _vmidDiskReads);
            variables = GpplVmidParser.TryParse(vmidPath, _logger);
            if (variables is not null)
                _logger.LogInformation("[vmid] Parsed {Path}: {Count} variables", LogDataMasking.MaskPath(vmidPath), variables.Count);
        }

        // The entry is stored even when parsing fails or the file is absent, so a null result is
        // cached too and disk is not hit again until the timestamp changes.
        _vmidCache[vmidPath] = new VmidCacheEntry(lastWrite, variables);
        return variables;
    }

    private sealed record VmidCacheEntry(DateTime LastWriteUtc, IReadOnlyList<GpplVmidVariable>? Variables);
}
