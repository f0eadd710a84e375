using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using System.Text.Json.Nodes;

namespace SOLNOTEC.Tests;

// One cloud stand-in for the test run, on a free loopback port, reached through SOLNOTEC_HTTP_BASE.
public sealed class ServerFixture : IDisposable
{
    private readonly WebApplication app;

    public ServerFixture()
    {
        app = TekmarCloudServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        app.Start();
        Environment.SetEnvironmentVariable("SOLNOTEC_HTTP_BASE", app.Urls.First());
    }

    public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
}

[CollectionDefinition("cloud")]
public class CloudCollection : ICollectionFixture<ServerFixture> { }

// A linked cloud as a driver wires it, over a fresh copy of the data file.
[Collection("cloud")]
public abstract class CloudTest : IDisposable
{
    protected const string Email = "owner@example.com";
    protected const string Password = "melt-2026";
    protected readonly SOLNOTECTekmarCloud cloud = new SOLNOTECTekmarCloud { pollingSeconds = 3600 };
    protected readonly List<SOLNOTECBaseDevice> added = new List<SOLNOTECBaseDevice>();
    protected readonly List<SOLNOTECBaseDevice> updated = new List<SOLNOTECBaseDevice>();
    protected readonly List<string> errors = new List<string>();
    protected int invalidLogins;

    protected CloudTest()
    {
        lock (TekmarCloudServer.sState)
            TekmarCloudServer.state = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!.AsObject();

        cloud.onAdd = device => { lock (added) added.Add(device); };
        cloud.onUpdate = device => { lock (updated) updated.Add(device); };
        cloud.onError = message => { lock (errors) errors.Add(message); };
        cloud.onInvalidLogin = () => Interlocked.Increment(ref invalidLogins);
    }

    protected bool link(bool celsius = true, string password = Password) => cloud.Link(Email, password, string.Empty, celsius);

    protected T device<T>(string name) where T : SOLNOTECBaseDevice => cloud.Devices.OfType<T>().Single(d => d.Name.EndsWith(name));

    // Changes the stand-in's state as the cloud's owner would, under its lock.
    protected static void change(Action<JsonObject> edit)
    {
        lock (TekmarCloudServer.sState)
            edit(TekmarCloudServer.state);
    }

    // The stand-in's document of one device, e.g. doc(0, 1) for the second device of the first building.
    protected static JsonObject doc(int building, int index)
    {
        lock (TekmarCloudServer.sState)
            return TekmarCloudServer.state["buildings"]![building]!["devices"]![index]!.AsObject();
    }

    public void Dispose() => cloud.Dispose();
}

public static class Wait
{
    public static bool For(Func<bool> condition, int seconds = 10)
    {
        DateTime until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(50);
        return condition();
    }
}
