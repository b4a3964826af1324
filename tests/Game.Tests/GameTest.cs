using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LuaFramework;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean engine scene, an empty data folder and a new GameManager, as a new
/// start of the player would.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly string Root = Path.Combine(Path.GetTempPath(), "game_tests" + Environment.ProcessId);
    protected static readonly string Packaged = AppContext.BaseDirectory + "StreamingAssets";
    protected readonly List<string> logs = new List<string>();

    protected GameTest()
    {
        if (Directory.Exists(Root)) Directory.Delete(Root, true);
        Application.persistentDataPath = Root + "/data";
        Application.streamingAssetsPath = Packaged;
        Application.platform = RuntimePlatform.WindowsPlayer;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.logMessageReceived += OnLog;
        AndroidJavaObject.calls.Clear();
        AndroidJavaObject.returns.Clear();
        AudioSource.played.Clear();
        Restart();
    }

    /// <summary>What a new start of the program clears: the scene, Lua and the GameManager.</summary>
    protected void Restart()
    {
        Engine.Reset();
        Main.inst = null;
        logs.Clear();
        LuaManager.inst.Close();
        GameManager.inst = (GameManager)Activator.CreateInstance(typeof(GameManager), true);
    }

    void OnLog(string message, string stack, LogType type)
    {
        logs.Add(message);
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        LuaManager.inst.Close();
    }

    protected bool Logged(string text)
    {
        return logs.Any(l => l.Contains(text));
    }

    protected int Count(string text)
    {
        return logs.Count(l => l.Contains(text));
    }

    /// <summary>Starts Lua as the game does, on the packaged lua bundle, without the rest of the start.</summary>
    protected void StartLua()
    {
        ResourceManager.AddBundle("lua.u3d", AssetBundle.LoadFromFileAsync(Packaged + "/lua.u3d").assetBundle, false);
        LuaManager.inst.Start();
    }

    /// <summary>A package of the game's own: the packaged lua bundle and this list.</summary>
    protected static void Package(string assetsList)
    {
        Directory.CreateDirectory(Root + "/package");
        File.Copy(Packaged + "/lua.u3d", Root + "/package/lua.u3d", true);
        File.WriteAllText(Root + "/package/AssetsList.ini", assetsList);
        Application.streamingAssetsPath = Root + "/package";
    }

    protected static void Run(Func<bool> done)
    {
        Assert.True(Engine.RunUntil(done), "timed out");
    }

    /// <summary>Writes a bundle (a zip of named assets) with one Lua file.</summary>
    protected static void WriteLuaBundle(string path, string mainLua)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.Delete(path);
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("Main.lua").Open()))
        {
            w.Write(mainLua);
        }
    }
}
