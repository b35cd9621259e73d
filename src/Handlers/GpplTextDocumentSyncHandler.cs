/*
 * Keeps the server's view of open GPPL documents in step with the client and publishes their
 * diagnostics. On open and on change, the full text is parsed at once through the shared cache and
 * the resulting analysis is passed to the analysis events. Opening a document publishes
 * diagnostics immediately. A change publishes only after a 150 ms pause, and each further edit to
 * the same URI restarts that pause through a per-URI cancellation source. Published diagnostics
 * combine parse, symbol, region, encoding and optional Pro multi-file results. Closing a document
 * cancels any pending publish, drops the URI from every store and clears its diagnostics on the
 * client.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using MediatR;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;
using IxraRix.GPPL.Server.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;

namespace IxraRix.GPPL.Server.Handlers;

/// <summary>
/// Обработчик документных событий: парсинг / анализ при открытии или изменении.
/// Публикация диагностик при изменении выполняется с дебаунсом.
/// </summary>
internal sealed class GpplTextDocumentSyncHandler : TextDocumentSyncHandlerBase, IGpplDiagnosticsRepublisher
{
    /// <summary>
    /// This delay applies only to publishing diagnostics after an edit; parsing still happens
    /// immediately in the change handler.
    /// </summary>
    private const int DebounceDelayMs = 150;
    
    private readonly ILogger<GpplTextDocumentSyncHandler> _logger;
    private readonly ILanguageServerFacade _server;
    private readonly GpplParseTreeCache _cache;
    private readonly GpplServerSettings _settings;
    private readonly GpplLocaleHolder _locale;
    private readonly GpplDocumentAnalysisEvents _analysisEvents;
    private readonly IProFeatureProvider? _proFeatures;
    /// <summary>
    /// Holds at most one pending publish per URI: the source for the task started by that URI's
    /// latest change. A newer change replaces the entry and cancels the old source. Each task
    /// removes only its own entry when it finishes.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _debouncers
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Open-документы (URI), учитывающий жизненный цикл LSP.
    /// Используется <see cref="GpplCacheInvalidator"/> для перепарсинга ТОЛЬКО открытых
    /// документов.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _openDocuments
        = new(StringComparer.Ordinal);

    /// <summary>
    /// Кэш результатов валидации кодировки: UriKey -> (ContentHash, ContentLength, EncodingName, Diagnostics).
    /// </summary>
    private readonly ConcurrentDictionary<string, (int Hash, int Length, string Encoding, IReadOnlyList<Diagnostic> Diagnostics)> _encodingCache
        = new(StringComparer.Ordinal);

    /// <summary>
    /// Снимок URI открытых документов для <see cref="GpplCacheInvalidator"/>.
    /// </summary>
    internal IReadOnlyCollection<string> GetOpenDocumentUrisSnapshot()
        => _openDocuments.Keys.ToArray();

    /// <summary>
    /// When proFeatures is null, the multi-file step in publishing is skipped.
    /// </summary>
    public GpplTextDocumentSyncHandler(
        ILogger<GpplTextDocumentSyncHandler> logger,
        ILanguageServerFacade server,
        GpplParseTreeCache cache,
        GpplServerSettings settings,
        GpplLocaleHolder locale,
        GpplDocumentAnalysisEvents analysisEvents,
        IProFeatureProvider? proFeatures = null)
    {
        _logger = logger;
        _server = server;
        _cache = cache;
        _settings = settings;
        _locale = locale;
        _analysisEvents = analysisEvents;
        _proFeatures = proFeatures;
    }

    /// <summary>
    /// Пере-публикует диагностику на все открытые документы из кэша,
    /// минуя полный пересбор AST.
    /// </summary>
    public async Task RepublishAllDiagnosticsAsync()
    {
        // Iterates the cache's own list of open URIs, not _openDocuments. A URI with no cached
        // analysis is skipped, and no cancellation token is used, so the batch always runs to the
        // end.
        foreach (var uri in _cache.OpenDocumentUris)
        {
            var analysis = _cache.GetAnalysis(uri);
            if (analysis != null)
            {
                await PublishDiagnosticsAsync(DocumentUri.Parse(uri), analysis, CancellationToken.None)
                    .ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Пере-публикует диагностику на указанные документы из кэша.
    /// </summary>
    public async Task RepublishDiagnosticsAsync(IEnumerable<DocumentUri> uris)
    {
        foreach (var uri in uris)
        {
            // The string form of the URI is the same key the handlers use, so lookups match what
            // didOpen and didChange stored.
            var analysis = _cache.GetAnalysis(uri.ToString());
            if (analysis != null)
            {
                await PublishDiagnosticsAsync(uri, analysis, CancellationToken.None)
                    .ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Немедленно (без дебаунса) перепарсить открытый документ и опубликовать
    /// обновлённую диагностику. Документы, которые не открыты, пропускаются.
    /// </summary>
    public async Task ReanalyzeAndRepublishAsync(DocumentUri uri)
    {
        var uriKey = uri.ToString();
        // Only URIs between a didOpen and their didClose are in this map, so closed documents are
        // never parsed again here.
        if (!_openDocuments.ContainsKey(uriKey))
        {
            _logger.LogDebug("ReanalyzeAndRepublish skipped (not open): {Uri}", LogDataMasking.MaskPath(uriKey));
            return;
        }

        // When the cache returns null, nothing is published and the client keeps its previous
        // diagnostics.
        var analysis = _cache.ReanalyzeDocument(uriKey);
        if (analysis is null)
            return;

        await PublishDiagnosticsAsync(uri, analysis, CancellationToken.None).ConfigureAwait(false);
    }

    public override TextDocumentAttributes GetTextDocumentAttributes(DocumentUri uri)
        => new(uri, GpplConstants.LanguageId);

    /// <summary>
    /// Full sync means every change carries the whole text, which the change handler relies on.
    /// Save omits the text because the save handler only logs.
    /// </summary>
    protected override TextDocumentSyncRegistrationOptions CreateRegistrationOptions(
        TextSynchronizationCapability capability,
        ClientCapabilities clientCapabilities)
        => new()
        {
            DocumentSelector = GpplConstants.DocumentSelector,
            Change = TextDocumentSyncKind.Full,
            Save = new SaveOptions { IncludeText = false }
        };

    public override async Task<Unit> Handle(
        DidOpenTextDocumentParams request,
        CancellationToken ct)
    {
        var uri = request.TextDocument.Uri.ToString();
        var content = request.TextDocument.Text;
        
        _logger.LogDebug("Opened: {Uri}", uri);
        
        // The cache analyses each document alone. The URI is marked open only after the
        // cache holds an analysis for it.
        var analysis = _cache.UpdateDocument(uri, content, request.TextDocument.Version);
        _openDocuments[uri] = 1;
        _analysisEvents.Publish(uri, analysis);
        // Opening is not debounced, so the first diagnostics appear as soon as parsing ends, under
        // the request's token.
        await PublishDiagnosticsAsync(request.TextDocument.Uri, analysis, ct).ConfigureAwait(false);
        return Unit.Value;
    }

    public override async Task<Unit> Handle(
        DidChangeTextDocumentParams request,
        CancellationToken ct)
    {
        var uri = request.TextDocument.Uri.ToString();
        // Under full sync the last change holds the complete document. An empty change list yields
        // an empty string, which is parsed as an empty document.
        var content = request.ContentChanges.LastOrDefault()?.Text ?? string.Empty;
        var docUri = request.TextDocument.Uri;

        // Немедленный парсинг; кэш анализирует каждый документ отдельно
        var analysis = _cache.UpdateDocument(uri, content, request.TextDocument.Version);
        _analysisEvents.Publish(uri, analysis);

        var cts = new CancellationTokenSource();
        CancellationTokenSource? prev = null;
        // The update lambda captures the replaced source so it can be cancelled below. If the
        // lambda runs more than once under contention, prev ends up as the value actually
        // replaced.
        _debouncers.AddOrUpdate(uri, cts, (_, old) => { prev = old; return cts; });

        if (prev != null)
        {
            try
            {
                // Cancelling the older source makes its delay throw, so only the newest edit's
                // task publishes. For example, edits at 0, 100 and 200 ms give a single publish at
                // about 350 ms.
                await prev.CancelAsync().ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                // Outdated instance already disposed, fine.
            }
        }

        // The handler returns without waiting for this task. Task.Run gets None so the task always
        // starts and its finally block always runs; cancellation goes through cts.Token inside.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(DebounceDelayMs, cts.Token).ConfigureAwait(false);

                // The cache is read again here instead of reusing the earlier analysis, so the
                // publish reflects whatever the cache holds after the delay.
                var analysis = _cache.GetAnalysis(uri);
                if (analysis is null)
                    return;

                // Passing the same token lets a later edit also cut short the multi-file
                // diagnostics request.
                await PublishDiagnosticsAsync(docUri, analysis, cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Normal cancellation when new edit arrives before debounce completes.
            }
            catch (ObjectDisposedException)
            {
                // Defensive: CTS disposed concurrently — safe to ignore.
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Ошибка debounced публикации диагностик {Uri}", LogDataMasking.MaskPath(uri));
            }
            finally
            {
                // The key-and-value overload removes the entry only if it still holds this source.
                // A task finishing late therefore cannot delete the entry that a newer edit
                // stored.
                _debouncers.TryRemove(new KeyValuePair<string, CancellationTokenSource>(uri, cts));
                try
                {
                    // Each source is disposed by its own task, including one the next change has
                    // already cancelled.
                    cts.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // CTS already disposed, fine.
                }
            }
        }, CancellationToken.None);

        return Unit.Value;
    }

    public override Task<Unit> Handle(
        DidSaveTextDocumentParams request,
        CancellationToken ct)
    {
        // Saving neither reparses nor publishes, since the content already arrived through
        // didChange.
        _logger.LogDebug("Saved: {Uri}", request.TextDocument.Uri);
        return Unit.Task;
    }

    public override async Task<Unit> Handle(
        DidCloseTextDocumentParams request,
        CancellationToken ct)
    {
        var uri = request.TextDocument.Uri.ToString();

        // Removing the entry before cancelling means the pending task's own removal finds nothing,
        // and its delay stops before it can publish.
        if (_debouncers.TryRemove(uri, out var cts))
        {
            try
            {
                await cts.CancelAsync().ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                // CTS уже освобождён, закрытие документа не меняет состояния
            }
        }

        // The URI is removed from the parse cache, the encoding cache and the open set, so nothing
        // is kept for a closed document.
        _cache.RemoveDocument(uri);
        _encodingCache.TryRemove(uri, out _);
        _openDocuments.TryRemove(uri, out _);

        _logger.LogDebug("Closed: {Uri}", uri);

        // Очищаем диагностики при закрытии документа
        _server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = request.TextDocument.Uri,
            Diagnostics = new Container<Diagnostic>()
        });

        return Unit.Value;
    }

    /// <summary>
    /// Публикует диагностики из кэшированного (полного или поврежденного) анализа.
    /// </summary>
    private async Task PublishDiagnosticsAsync(
        DocumentUri uri,
        GpplDocumentAnalysis analysis,
        CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();

        // A limit diagnostic replaces every other result, and the encoding cache is neither read
        // nor updated in this case.
        if (analysis.LimitDiagnostic != null)
        {
            _server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
            {
                Uri = uri,
                Diagnostics = new Container<Diagnostic>(analysis.LimitDiagnostic)
            });
            return;
        }

        // Results are merged in this order: parse, symbol, region, encoding, then multi-file. The
        // parse list is copied, so the cached analysis is not changed.
        var all = new List<Diagnostic>(analysis.Snapshot.ParseDiagnostics);
        if (analysis.SymbolTable != null)
        {
            all.AddRange(analysis.SymbolTable.Diagnostics);
        }
        if (analysis.RegionDiagnostics is { Count: > 0 })
        {
            all.AddRange(analysis.RegionDiagnostics);
        }

        // Кэш валидации кодировки: пересчитываем только при смене контента или настроек
        var text = analysis.Snapshot.Text;
        // Validation reruns when the hash, length or encoding setting differs from the cached
        // entry. A change to the encoding setting therefore takes effect at the next publish.
        var hash = ComputeHash(text);
        var length = text.Length;
        var uriKey = uri.ToString();
        var settingsEncoding = _settings.EncodingName;

        IReadOnlyList<Diagnostic> encodingDiagnostics;
        if (_encodingCache.TryGetValue(uriKey, out var cached)
            && cached.Hash == hash
            && cached.Length == length
            && cached.Encoding == settingsEncoding)
        {
            encodingDiagnostics = cached.Diagnostics;
        }
        else
        {
            // The new result overwrites any earlier entry for this URI.
            encodingDiagnostics = GpplEncodingValidator.Validate(text, settingsEncoding, _locale.L10n);
            _encodingCache[uriKey] = (hash, length, settingsEncoding, encodingDiagnostics);
        }

        if (encodingDiagnostics.Count > 0)
        {
            all.AddRange(encodingDiagnostics);
        }

        // Pro multi-file диагностики
        if (_proFeatures?.CanHandleMultiFile == true)
        {
            var mfDiagnostics = await _proFeatures.GetMultiFileDiagnosticsAsync(uri, ct).ConfigureAwait(false);
            foreach (var diagnostic in mfDiagnostics)
            {
                // Дедупликация: не добавлять диагностику с тем же кодом и диапазоном
                if (!all.Any(existing => 
                    existing.Code.HasValue &&
                    diagnostic.Code.HasValue &&
                    existing.Code.Value.String == diagnostic.Code.Value.String && 
                    Equals(existing.Range, diagnostic.Range)))
                {
                    all.Add(diagnostic);
                }
            }
        }

        _server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = uri,
            Diagnostics = new Container<Diagnostic>(all)
        });

        sw.Stop();

        // The measured time includes waiting for the multi-file provider.
        _logger.LogInformation("[perf] PublishDiagnostics uri={Uri} count={Count} time={Ms}ms",
            LogDataMasking.MaskPath(uri.ToString()), all.Count, sw.Elapsed.TotalMilliseconds.ToString("F2"));
    }

    /// <summary>
    /// Computes a 32-bit FNV-1a-style hash with one xor-and-multiply step per UTF-16 char rather
    /// than per byte. Overflow wraps inside the unchecked block.
    /// </summary>
    private static int ComputeHash(string text)
    {
        unchecked
        {
            // The offset basis does not fit in an int and wraps to -2128831035, which is the value
            // returned for an empty string.
            var hash = (int)2166136261;
            foreach (var c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}
