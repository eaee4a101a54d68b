/*
 * Base of every test class here. It snapshots the mutable static fields of the game and engine
 * assemblies once; each Start writes those values back, resets the engine and the PlayerPrefs
 * file, routes Console into Output and starts the host. Dispose clears the proxy, stops a server
 * if the test started one, and fails the test if Output holds "Exception in ".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine, empty PlayerPrefs and every static field as the program starts, then the
// example host loads Splash; Console output (Debug.Log, OpenURL, Adjust) is kept in Output.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Taken once, before the first test builds anything. Const and readonly fields are skipped, as
    /// are open generic types, whose static fields cannot be read.
    /// </summary>
    static readonly List<(FieldInfo field, object value)> statics = new[] { typeof(GameManager).Assembly, typeof(Engine).Assembly }
        .SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToList();
    /// <summary>
    /// The process id in the name keeps separate test processes off one prefs file.
    /// </summary>
    static readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Environment.ProcessId + ".txt");
    protected StringWriter Output = new StringWriter();
    protected StatsServer Server;

    protected GameTest() => Start(false);

    protected void Start(bool keepPrefs)
    {
        foreach (var (field, value) in statics) field.SetValue(null, value);
        PlayerPrefs.path = prefs;
        Engine.Reset(keepPrefs);
        // The same writer is used on every Start, so output from restarts within a test
        // accumulates.
        Console.SetOut(Output);
        Host.Start();
    }

    // Starts the server stand-in on a free loopback port with the proxy pointed at it.
    protected void StartServer()
    {
        // Port 0 lets the system pick a free port, which is released again so the server can bind
        // it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new StatsServer(port, Path.Combine(AppContext.BaseDirectory, "Resources", "Levels"));
        Server.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
    }

    protected static void Do(params string[] commands)
    {
        foreach (var command in commands) Host.Do(command);
    }

    protected static string Show() => Host.Show();
    protected static GameManager Game => GameManager.instance;
    protected static UIManager UI => GameManager.instance.uiManager;
    protected static LevelGenerator Level => GameManager.instance.levelGenerator;
    protected static Obstacle[] Obstacles => Engine.Live<Obstacle>().ToArray();
    protected static GameObject Find(string name) => Engine.Objects.First(o => o.name == name);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("http_proxy", null);
        Server?.Stop();
        Assert.DoesNotContain("Exception in ", Output.ToString());
    }
}
