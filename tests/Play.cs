// Test helper: a fresh game for each test, on the scene that example/Scene.cs loads, with its own
// persistentDataPath and its own game server stand-in serving stubs/server with the test's binds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using IgaworksUnityAOS;
using NoahUnity;
using SylaRiaFramework;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
    public readonly GameServer server;
    public readonly string www;
    public GameObject canvas;
    // App's state as a new game starts, taken before any test changes it.
    private static readonly Dictionary<FieldInfo, object> newGame =
        typeof(App).GetFields(BindingFlags.Public | BindingFlags.Static).ToDictionary(f => f, f => f.GetValue(null));
    private readonly string dir = Path.Combine(Path.GetTempPath(), "tapgame-" + Guid.NewGuid());

    /// <summary>binds override the sample bind.json; a null value drops the key.</summary>
    public Play(params (string key, object value)[] binds)
    {
        Engine.Clear();
        foreach (var (field, value) in newGame) {
            field.SetValue(null, value is Array array ? array.Clone() : value);
        }
        www = Path.Combine(dir, "server");
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "server"), "*", SearchOption.AllDirectories)) {
            string to = Path.Combine(www, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "server"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        JsonObject bind = JsonNode.Parse(File.ReadAllText(Path.Combine(www, "bind.json"))).AsObject();
        foreach (var (key, value) in binds) {
            bind.Remove(key);
            if (value != null) {
                bind[key] = JsonValue.Create(value);
            }
        }
        File.WriteAllText(Path.Combine(www, "bind.json"), bind.ToJsonString());
        Application.persistentDataPath = Path.Combine(dir, "data");
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        server = new GameServer(www, "http://localhost:" + port + "/");
        Server.APP_ROOT = "http://localhost:" + port;
        Noah.Instance.calls.Clear();
        IgaworksUnityPluginAOS.events.Clear();
        Application.openedURLs.Clear();
        canvas = Scene.Load();
    }

    /// <summary>Quits and starts the game again on the same device and server.</summary>
    public void Restart()
    {
        Engine.Clear();
        canvas = Scene.Load();
    }

    public void Run(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 10); i++) {
            Engine.Step(0.1f);
        }
    }

    /// <summary>The component T of the object at path ("A/B": B under A) under the Canvas.</summary>
    public T Ui<T>(string path)
    {
        GameObject o = canvas;
        foreach (string name in path.Split('/')) {
            o = o.FindDeep(name);
        }
        return o.GetComponent<T>();
    }

    /// <summary>The four network weights of a rate key: admob, amoad, amoad_webview, chartboost.</summary>
    public static (string, object)[] Rates(string key, int admob, int amoad, int webview, int chartboost)
    {
        return new (string, object)[] { (key + "_admob", admob), (key + "_amoad", amoad), (key + "_amoad_webview", webview), (key + "_chartboost", chartboost) };
    }

    public void Dispose()
    {
        Engine.Clear();
        server.Dispose();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Directory.Delete(dir, true);
    }
}
