// Starts a scene through the start's own scene code in a fresh engine, with its own persistent, server and bucket
// folders, and drives it with the typed commands a player would use.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    public static readonly string Root = FindRoot();
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (d != null && !File.Exists(Path.Combine(d.FullName, "Game.slnx"))) d = d.Parent;
        return d?.FullName ?? Directory.GetCurrentDirectory();
    }

    public GameRun(string scene = null, string persistent = "persistent")
    {
        Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", Path.Combine(Root, "Assets", "StreamingAssets"));
        Environment.SetEnvironmentVariable("GAMESPARKS_SERVER_PATH", Path.Combine(Dir, "server"));
        Environment.SetEnvironmentVariable("S3_BUCKET_ROOT", Path.Combine(Dir, "bucket"));
        // The same draws on every run of a test, so a played match goes the same way each time.
        UnityEngine.Random.InitState(1);
        Restart(scene, persistent);
    }

    /// <summary>A new run of the program (or another device, with another persistent folder) on the same server.</summary>
    public void Restart(string scene = null, string persistent = "persistent")
    {
        foreach (var root in Engine.Roots().ToList()) UnityEngine.Object.DestroyImmediate(root); // the last run's scripts end as at quit, off the static events
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Dir, persistent));
        Engine.Reset();
        GameSparks.GSServer.Folder = Path.Combine(Dir, "server");
        GameSparks.GSServer.ResetState();
        PlayerPrefs.Reload();
        foreach (var f in typeof(OnlineSystemPersistentStore).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)) f.SetValue(null, f.FieldType == typeof(int) ? (object)-1 : null);
        Debug.Output = TextWriter.Null;
        TextScreen.QuitRequested = false;
        Scenes.RegisterAll();
        if (scene != null) { Engine.LoadSceneNow(scene); Engine.Run(0.2f); }
    }

    /// <summary>Runs typed commands and returns what they printed.</summary>
    public string Do(params string[] commands)
    {
        var output = new StringWriter();
        foreach (var c in commands) TextScreen.Execute(c, output);
        return output.ToString();
    }

    public string Show() { return Do("show"); }

    public void Dispose()
    {
        foreach (var root in Engine.Roots().ToList()) UnityEngine.Object.DestroyImmediate(root);
        Engine.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
