using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Server;
using Serilog;
using IxraRix.GPPL.Server;
using IxraRix.GPPL.Server.Handlers;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Logging;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;

// The language server an editor's client starts; the protocol runs over stdin/stdout, so logs go
// to a daily file under the temp directory and never to stdout.
var options = new GpplServerOptions
{
    IsDevelopment = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") == "Development",
};

var logConfig = new LoggerConfiguration()
    .WriteTo.File(Path.Combine(Path.GetTempPath(), "ixrarix-gppl", GpplConstants.LogFileName),
        rollingInterval: RollingInterval.Day);
Log.Logger = (options.IsDevelopment ? logConfig.MinimumLevel.Debug() : logConfig.MinimumLevel.Information())
    .CreateLogger();

// The library drops initialize's locale while reading the request, so it is taken from the raw
// params on the way in.
var localeReader = new InitializeLocaleReader();
var server = await LanguageServer.From(o =>
{
    o.Serializer.JsonSerializer.Converters.Add(localeReader);
    o.WithInput(Console.OpenStandardInput())
        .WithOutput(Console.OpenStandardOutput())
        .WithServerInfo(new ServerInfo { Name = GpplConstants.AppName })
        .ConfigureLogging(b => b.ClearProviders().AddSerilog(Log.Logger)
            .SetMinimumLevel(options.IsDevelopment ? LogLevel.Debug : LogLevel.Information))
        .WithServices(s => s
            .AddSingleton(options)
            .AddSingleton<GpplServerSettings>()
            .AddSingleton<GpplLocaleHolder>()
            .AddSingleton<GpplParserService>()
            .AddSingleton<GpplParseTreeCache>()
            .AddSingleton<GpplDocumentAnalysisEvents>()
            .AddSingleton<IProFeatureProvider, NoopProFeatureProvider>()
            .AddSingleton<GpplTextDocumentSyncHandler>()
            .AddSingleton<IGpplDiagnosticsRepublisher>(sp => sp.GetRequiredService<GpplTextDocumentSyncHandler>()))
        .WithHandler<GpplTextDocumentSyncHandler>()
        .WithHandler<GpplDidChangeConfigurationHandler>()
        .WithHandler<GpplCompletionHandler>()
        .WithHandler<GpplHoverHandler>()
        .WithHandler<GpplDefinitionHandler>()
        .WithHandler<GpplReferencesHandler>()
        .WithHandler<GpplDocumentHighlightHandler>()
        .WithHandler<GpplRenameHandler>()
        .WithHandler<GpplPrepareRenameHandler>()
        .WithHandler<GpplDocumentSymbolHandler>()
        .WithHandler<GpplFoldingRangeHandler>()
        .WithHandler<GpplDocumentFormattingHandler>()
        .WithHandler<GpplSemanticTokensHandler>()
        .WithHandler<GpplSignatureHelpHandler>()
        .WithHandler<GpplDocumentLinkHandler>()
        .WithHandler<GpplCodeActionHandler>()
        .OnInitialize((srv, request, ct) =>
        {
            srv.Services.GetRequiredService<GpplLocaleHolder>().Initialize(request.Locale ?? localeReader.Locale);
            return Task.CompletedTask;
        });
}).ConfigureAwait(false);

await server.WaitForExit.ConfigureAwait(false);
await Log.CloseAndFlushAsync().ConfigureAwait(false);

/// <summary>Reads <c>locale</c> from the raw initialize params and leaves the rest to the library.</summary>
sealed class InitializeLocaleReader : JsonConverter
{
    public string? Locale { get; private set; }

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => objectType.Name == "InternalInitializeParams";

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var raw = JObject.Load(reader);
        Locale = raw["locale"]?.Value<string>();
        var result = Activator.CreateInstance(objectType, nonPublic: true)!;
        serializer.Populate(raw.CreateReader(), result);
        return result;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
        throw new NotSupportedException();
}
