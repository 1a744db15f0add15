/*
 * Checks hosting and joining through the main menu. A good host spawns the local player and drops
 * the menu, while an empty port leaves everything as it was. A client in this process joins a host
 * started as a second dotnet process of the same program, which the test drives by writing
 * commands to its standard input and polling its output.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class NetworkTests {
    [Fact]
    public void HostSpawnsThePlayerAndShowsTheHologram() {
        var play = Play.Hosted();
        Assert.Equal(new Vector3(200, 1, 330), Player.Instance.transform.position);
        Assert.Empty(Engine.Find<MainMenuCanvas>());
        Assert.Equal(Vector3.one * 0.01f, Play.Find<Hologram>("Hologram").transform.localScale);
        var flags = Player.Instance.GetComponent<script_playernetwork>();
        // All three flags hold for the host's own player; a client's player has iH false.
        Assert.True(flags.iLP && flags.iS && flags.iH);
        Assert.True(NetworkManager.Singleton.IsHost);
    }

    [Fact]
    public void HostWithAnEmptyPortFailsAndKeepsTheMenu() {
        // With no port typed, a FormatException ends up in the output and nothing changes: there
        // is no player and no server, the menu stays, and the hologram keeps scale zero.
        var play = new Play("type IP 127.0.0.1", "button Host", "wait 0.5");
        Assert.Contains("System.FormatException", play.Output);
        Assert.Null(Player.Instance);
        Assert.False(NetworkManager.Singleton.IsServer);
        Assert.Single(Engine.Find<MainMenuCanvas>());
        Assert.Equal(Vector3.zero, Play.Find<Hologram>("Hologram").transform.localScale);
    }

    [Fact]
    public void ClientConnectsToAHostInAnotherProcess() {
        int port = Play.FreePort();
        var host = Process.Start(new ProcessStartInfo("dotnet", typeof(Game).Assembly.Location) {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        });
        var hostOutput = new StringBuilder();
        // Output lines arrive on another thread, so both this handler and HostSays lock the
        // builder.
        host.OutputDataReceived += (_, e) => { lock (hostOutput) hostOutput.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        bool HostSays(string text) { lock (hostOutput) return hostOutput.ToString().Contains(text); }
        try {
            host.StandardInput.WriteLine($"type IP 127.0.0.1\ntype Port {port}\nbutton Host\nwait 0.2");
            // Waits up to 200 × 50 ms, ten seconds, for the host to report its own client 0.
            for (int i = 0; i < 200 && !HostSays("Client 0 connected"); i++) Thread.Sleep(50);

            var client = new Play("type IP 127.0.0.1", $"type Port {port}");
            var connect = Play.Find<UnityEngine.UI.Button>("Connect");
            client.Do("button Connect");
            Assert.False(connect.interactable);
            // Keeps feeding the host waits of 0.1 seconds, so its game time moves on while the
            // loop polls for the client's arrival.
            for (int i = 0; i < 200 && !HostSays("Client 1 connected"); i++) {
                host.StandardInput.WriteLine("wait 0.1");
                Thread.Sleep(50);
            }
            for (int i = 0; i < 200 && !Player.Instance; i++) {
                client.Do("wait 0.1");
                Thread.Sleep(20);
            }
            Assert.True(HostSays("Client 1 connected"));
            Assert.Equal(new Vector3(200, 1, 330), Player.Instance.transform.position);
            Assert.False(Player.Instance.GetComponent<script_playernetwork>().iH);
            Assert.Empty(Engine.Find<MainMenuCanvas>());
            Assert.Equal(Vector3.one * 0.01f, Play.Find<Hologram>("Hologram").transform.localScale);
        }
        finally {
            // Closing standard input ends the host's command stream; a host still running after
            // five seconds is killed.
            host.StandardInput.Close();
            if (!host.WaitForExit(5000)) host.Kill();
        }
    }
}
