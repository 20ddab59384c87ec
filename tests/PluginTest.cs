using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Example;
using Resto.Front.Api.Data.Assortment;
using Telroria;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.NorneLio.Tests;

/// <summary>
/// Starts the plug-in as the example does, on the example's terminal data, against the service
/// stand-in on the port that App.config names.
/// </summary>
public abstract class PluginTest : IDisposable
{
    protected static readonly TelroriaService Service = TelroriaService.StartAsync(5871).GetAwaiter().GetResult();
    private readonly StringWriter logText = new();
    private readonly TextWriter log;
    protected readonly IFrontPlugin Plugin;

    protected PluginTest()
    {
        Service.Requests.Clear();
        Service.Messages.Clear();
        log = TextWriter.Synchronized(logText);
        Plugin = Host.Start(Path.Combine(AppContext.BaseDirectory, "terminal.json"), new Log(log));
        WaitFor(() => Service.Connections == 1);
    }

    protected static Terminal Terminal => (Terminal)PluginContext.Operations;

    public void Dispose() => Plugin.Dispose();

    protected static Product Product(string name) => Terminal.Products.Single(product => product.Name == name);

    protected static void Press(int number) => Terminal.Buttons[number - 1].Action((null, null));

    /// <summary>
    /// Waits for the requests to an upload path and gives the list that each one carried.
    /// </summary>
    protected static List<JsonArray> Posted(string kind, string list, int count)
    {
        Func<IEnumerable<(string Path, string Body)>> requests = () => Service.Requests.Where(request => request.Path == "/api/Request/" + kind);
        WaitFor(() => requests().Count() >= count);
        return requests().Select(request => JsonNode.Parse(request.Body)[list].AsArray()).ToList();
    }

    protected string LogText()
    {
        lock (log)
        {
            return logText.ToString();
        }
    }

    protected static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20)));
}
