/*
 * Builds a Game that prints into a private StringWriter and feeds it command lines one by one, so
 * tests act through commands and read back all that was printed. Every Play points Engine.Out at
 * its own writer and reseeds Random with 7, so each test starts from the same random sequence.
 * Because this state is static, the assembly runs tests one at a time.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example in this process, as `dotnet run --project example` does, and keeps what it prints.
/// </summary>
public sealed class Play {
    readonly StringWriter output = new StringWriter();
    public readonly Game Game;

    public Play(params string[] lines) {
        Engine.Out = output;
        Random.InitState(7);
        Game = new Game();
        Do(lines);
    }

    public Play Do(params string[] lines) {
        foreach (var line in lines) Game.Run(line);
        return this;
    }

    public string Output => output.ToString();
    public void Clear() => output.GetStringBuilder().Clear();

    /// <summary>
    /// Port 0 lets the system pick a free loopback port, which is read back and released for the
    /// game to use.
    /// </summary>
    public static int FreePort() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static Play Hosted(params string[] lines) =>
        new Play("type IP 127.0.0.1", $"type Port {FreePort()}", "button Host", "wait 0.5").Do(lines);

    public static T Find<T>(string name) where T : Component => Engine.Find<T>().First(c => c.name == name);
}
