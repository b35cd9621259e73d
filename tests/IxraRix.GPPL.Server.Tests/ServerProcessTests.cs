using System.Diagnostics;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IxraRix.GPPL.Server.Tests;

/// <summary>Starts the built server as an editor does and speaks LSP to it over stdio.</summary>
public sealed class ServerProcessTests : IDisposable
{
    private readonly Process _server = Process.Start(new ProcessStartInfo("dotnet",
        $"\"{Path.Combine(AppContext.BaseDirectory, "IxraRix.GPPL.Server.dll")}\"")
    {
        RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
    })!;

    private int _nextId;

    [Fact]
    public async Task ServerPublishesDiagnosticsAndRepublishesOnEncodingChange()
    {
        var init = await Request("initialize", new JObject { ["processId"] = null, ["locale"] = "ru", ["capabilities"] = new JObject { ["textDocument"] = new JObject() } });
        Assert.Equal(14, ((JObject)init["result"]!["capabilities"]!).Properties().Count(p => p.Name.EndsWith("Provider") || p.Name == "textDocumentSync"));
        Send(new JObject { ["method"] = "initialized", ["params"] = new JObject() });

        Send(new JObject
        {
            ["method"] = "textDocument/didOpen",
            ["params"] = new JObject { ["textDocument"] = new JObject {
                ["uri"] = "file:///tmp/gppl-process/a.gpp", ["languageId"] = "gppl", ["version"] = 1,
                ["text"] = "@init_post\n  string s\n  s = (1 + 2\n  s = 'ä'\nendp\n" } },
        });
        var opened = await Next(m => (string?)m["method"] == "textDocument/publishDiagnostics");
        Assert.Equal(("GPPL1010", "Отсутствует закрывающая скобка ')'"),
            ((string)opened["params"]!["diagnostics"]![0]!["code"]!, (string)opened["params"]!["diagnostics"]![0]!["message"]!));

        Send(new JObject
        {
            ["method"] = "workspace/didChangeConfiguration",
            ["params"] = new JObject { ["settings"] = new JObject { ["gppl"] = new JObject { ["encoding"] = "windows1251" } } },
        });
        var republished = await Next(m => (string?)m["method"] == "textDocument/publishDiagnostics");
        Assert.Contains("GPPL3001", republished["params"]!["diagnostics"]!.Select(d => (string)d["code"]!));

        await Request("shutdown", null);
        Send(new JObject { ["method"] = "exit" });
        Assert.True(_server.WaitForExit(10_000));
    }

    public void Dispose()
    {
        if (!_server.HasExited) _server.Kill();
        _server.Dispose();
    }

    private void Send(JObject message)
    {
        message["jsonrpc"] = "2.0";
        var body = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
        var stream = _server.StandardInput.BaseStream;
        stream.Write(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"));
        stream.Write(body);
        stream.Flush();
    }

    private Task<JObject> Request(string method, JToken? parameters)
    {
        var id = ++_nextId;
        Send(new JObject { ["id"] = id, ["method"] = method, ["params"] = parameters });
        return Next(m => (int?)m["id"] == id && m["method"] is null);
    }

    /// <summary>Reads messages until one matches, answering the server's own requests on the way.</summary>
    private async Task<JObject> Next(Func<JObject, bool> match)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var stream = _server.StandardOutput.BaseStream;
        while (true)
        {
            var header = new StringBuilder();
            var one = new byte[1];
            while (!header.ToString().EndsWith("\r\n\r\n"))
            {
                Assert.Equal(1, await stream.ReadAsync(one, timeout.Token));
                header.Append((char)one[0]);
            }
            var length = int.Parse(header.ToString().Split(':')[1].Trim());
            var body = new byte[length];
            await stream.ReadExactlyAsync(body, timeout.Token);
            var message = JObject.Parse(Encoding.UTF8.GetString(body));
            if (message["id"] is not null && message["method"] is not null)
                Send(new JObject { ["id"] = message["id"], ["result"] = null });
            if (match(message)) return message;
        }
    }
}
