/*
 * Covers the update paths. These are the TCP version check in ConnectUpdate and hot updates that
 * compare the local AssetsList.ini with the list the CDN serves for the answered asset version.
 * They also include the Android APK download, reloading bundles, and per-game module downloads.
 * Each test gets its own CdnServer over a folder under Root, which records the paths requested and
 * is disposed with the test. StartWithAnswer packages a list and lua bundle, optionally puts a
 * list for the given asset version on the CDN, and calls CheckVersion once Main exists.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LuaFramework;
using Servers;
using UnityEngine;
using Xunit;

public class UpdateTests : GameTest
{
    const string UpdatedMain = "function Main() print('Lua Main: updated') end";
    readonly CdnServer cdn;
    readonly string cdnRoot = Root + "/cdn";

    public UpdateTests()
    {
        Directory.CreateDirectory(cdnRoot);
        cdn = new CdnServer(cdnRoot);
    }

    public override void Dispose()
    {
        cdn.Dispose();
        base.Dispose();
    }

    [Fact]
    public void VersionCheckReachesLua()
    {
        using (var server = new VersionServer(3, 2, 1234))
        {
            StartGame();
            // The three values from the version server reach Lua's ConnectUpdateCallBack, and the
            // server receives the last two arguments, 7 and 2.
            new ConnectUpdate().ConnectUpdateServer("localhost", server.Port, 7, 2);
            Run(() => Logged("UpdateManager.ConnectUpdateCallBack(3, 2, 1234)"));
            Assert.Equal((7, 2), server.requests.Single());
        }
    }

    [Fact]
    public void VersionCheckErrorPaths()
    {
        using (var server = new VersionServer(3, 2, 1234) { replyDelayMs = 300 })
        {
            StartGame();
            var check = new ConnectUpdate();
            check.ConnectUpdateServer("127.0.0.1", server.Port, 7, 2);
            // replyDelayMs holds the answer back so the timeouts come first. Two TimeOut calls
            // still give one timeout in Lua, and the late answer never reaches Lua.
            Run(() => server.requests.Count == 1);
            check.TimeOut();
            check.TimeOut();
            Engine.RunUntil(() => false, 1);
            Assert.Equal(1, Count("UpdateManager.ConnectUpdateTimeOut()"));
            Assert.False(Logged("ConnectUpdateCallBack"));

            const string closed = "已经成功断开与版本服务连接！";
            int closes = Count(closed);
            var closing = new TcpListener(IPAddress.Loopback, 0);
            closing.Start();
            new ConnectUpdate().ConnectUpdateServer("127.0.0.1", ((IPEndPoint)closing.LocalEndpoint).Port, 7, 2);
            using (var peer = closing.AcceptTcpClient())
            {
                // The listener reads the request and then closes the connection, which the client
                // logs as a disconnect.
                peer.GetStream().ReadExactly(new byte[34]);
            }
            closing.Stop();
            Run(() => Count(closed) == closes + 1);

            new ConnectUpdate().ConnectUpdateServer("no.such.host.invalid", server.Port, 7, 2);
            // A host that cannot be resolved fails at once, before any connection is tried.
            Assert.True(Logged("Parse ip from no.such.host.invalid failed"));
            server.Dispose();
            var refused = new ConnectUpdate();
            refused.ConnectUpdateServer("127.0.0.1", server.Port, 7, 2);
            Run(() => Logged("连接版本服务器失败！"));
            refused.SendData();
            // Between the count taken earlier and here, the disconnect message has appeared twice:
            // once for the closed peer and once more on the refused path.
            Assert.Equal(closes + 2, Count(closed));
        }
    }

    void StartGame()
    {
        StartupScene.Build();
        Run(() => Logged("Lua Main: the game starts"));
    }

    /// <summary>The package's list and lua bundle, and the start with a version server's answer.</summary>
    void StartWithAnswer(int big, int asset, string serverList)
    {
        // The package's list gives lua.u3d the value h1,100.
        Package("AssetsUrl=" + cdn.Url + "\nAssetsVersion=1\nlua.u3d=h1,100\n");
        if (serverList != null) File.WriteAllText(cdnRoot + "/AssetsList_" + asset + ".ini", "AssetsUrl=" + cdn.Url + "\nAssetsVersion=" + asset + "\n" + serverList);
        StartupScene.Build();
        Run(() => Main.inst != null);
        GameManager.inst.CheckVersion(big, asset, 0);
    }

    [Fact]
    public void HotUpdateDownloadsChangedBundlesBeforeTheGameStarts()
    {
        WriteLuaBundle(cdnRoot + "/lua_h2.u3d", UpdatedMain);
        // The server list names lua_h2.u3d, yet the download is stored as lua.u3d, and the saved
        // list takes version 2 and the entry lua.u3d=h2,100.
        StartWithAnswer(3, 2, "lua_h2.u3d=h2,100\n");
        Run(() => Logged("Lua Main: updated"));
        Assert.True(Logged("RunProgress: 正在下载更新... (0/1) 100%"));
        Assert.Equal(File.ReadAllBytes(cdnRoot + "/lua_h2.u3d"), File.ReadAllBytes(Util.dataPath + "lua.u3d"));
        // The download goes through a .temp file, which is gone once the update ends.
        Assert.False(File.Exists(Util.dataPath + "lua_h2.u3d.temp"));
        string list = File.ReadAllText(Util.dataPath + "AssetsList.ini");
        Assert.Contains("AssetsVersion=2", list);
        Assert.Contains("lua.u3d=h2,100", list);
    }

    [Fact]
    public void NoUpdateWhenTheListIsUnchangedTheServerFailedOrTheCdnErrs()
    {
        // The entry carries the same h1 as the package, so only the list is fetched and nothing is
        // downloaded.
        StartWithAnswer(3, 2, "lua_h1.u3d=h1,100\n");
        Run(() => Logged("Lua Main: the game starts"));
        Assert.Equal(new[] { "/AssetsList_2.ini" }, cdn.requested);

        Restart();
        // An answer of zeros is logged as a failed version check, and the game starts without an
        // update.
        StartWithAnswer(0, 0, null);
        Run(() => Logged("Lua Main: the game starts"));
        Assert.True(Logged("获取版本服务器的值失败了"));

        Restart();
        // There is no list for version 5 on the CDN; the error is logged and the game still
        // starts.
        StartWithAnswer(3, 5, null);
        Run(() => Logged("Lua Main: the game starts"));
        Assert.True(Logged("UpdateResource files.txt error!"));
        Assert.Contains("/AssetsList_5.ini", cdn.requested);
    }

    [Fact]
    public void OnAndroidANewVersionIsDownloadedAndInstalled()
    {
        Application.platform = RuntimePlatform.Android;
        File.WriteAllText(cdnRoot + "/game.apk", "apk");
        // On Android, a VersionUrl in the list leads to a message box. After OK the APK is saved
        // under userPath with the big version in its name and passed to InstallAPK, and then the
        // game quits.
        StartWithAnswer(3, 2, "VersionUrl=" + cdn.Url + "game.apk\n");
        Run(() => Main.inst.isShowMsgBox);
        Main.inst.okButton.onClick.Invoke();
        Run(() => Engine.QuitRequested);
        string apk = Util.userPath + "apk/version_3.apk";
        Assert.Equal("apk", File.ReadAllText(apk));
        var install = AndroidJavaObject.calls.Single(c => c.method == "InstallAPK");
        Assert.Equal(new object[] { apk }, install.args);
    }

    [Fact]
    public void ReloadAssetBundlesThenCallsLua()
    {
        StartGame();
        // Replaces the packaged bundle with one whose Main.lua differs, so the reload shows in the
        // loaded text.
        WriteLuaBundle(Root + "/package/lua.u3d", UpdatedMain);
        Application.streamingAssetsPath = Root + "/package";
        LuaManager.inst.lua.DoString("function Reloaded() print('reloaded') end");
        GameManager.inst.ReloadAssetBundles(new[] { "lua.u3d" }, LuaManager.inst.lua.GetFunction("Reloaded"));
        Run(() => Logged("reloaded"));
        Assert.Equal(UpdatedMain, ResourceManager.LoadAsset<TextAsset>("lua", "Main.lua").text);
    }

    [Fact]
    public void GameModuleDownload()
    {
        StartGame();
        LuaManager.inst.lua.DoString("function Module(v) print('module: ' .. tostring(v)) end");
        GameManager.DownloadGameModule("poker", cdn.Url, LuaManager.inst.lua.GetFunction("Module"));
        // With no pokerAssetsList.ini on the CDN yet, Lua gets noRemoteCfg.
        Run(() => Logged("module: noRemoteCfg"));

        Directory.CreateDirectory(cdnRoot + "/poker");
        // The second entry's relative path is never requested; only poker.u3d is fetched.
        File.WriteAllText(cdnRoot + "/poker/pokerAssetsList.ini", "poker.u3d=v1,10\n../escape.u3d=v1,10\n");
        WriteLuaBundle(cdnRoot + "/poker/poker.u3d", "");
        GameManager.DownloadGameModule("poker", cdn.Url, LuaManager.inst.lua.GetFunction("Module"));
        Run(() => Main.inst.isShowMsgBox);
        Main.inst.okButton.onClick.Invoke();
        Run(() => Logged("module: start"));
        // After the first noRemoteCfg, Lua gets 0, then 1.0, then start, and the bundle and list
        // are saved in the module's folder under the data path.
        Assert.Equal(new[] { "module: 0", "module: 1.0", "module: start" }, logs.Where(l => l.StartsWith("module: ")).Skip(1));
        Assert.True(File.Exists(Util.dataPath + "poker/poker.u3d"));
        Assert.True(File.Exists(Util.dataPath + "poker/pokerAssetsList.ini"));
        Assert.DoesNotContain(cdn.requested, p => p.Contains("escape"));

        GameManager.DownloadGameModule("poker", cdn.Url, LuaManager.inst.lua.GetFunction("Module"));
        // A third call with nothing changed gives noupdate.
        Run(() => Logged("module: noupdate"));

        Directory.CreateDirectory(cdnRoot + "/cards");
        File.WriteAllText(cdnRoot + "/cards/cardsAssetsList.ini", "cards.u3d=v1,10\n");
        // cards.u3d is not on the CDN. OK and Cancel each end in noRemoteCfg, so the count,
        // including the first poker call, goes to 2 and then 3.
        foreach (bool ok in new[] { true, false })
        {
            GameManager.DownloadGameModule("cards", cdn.Url, LuaManager.inst.lua.GetFunction("Module"));
            Run(() => Main.inst.isShowMsgBox);
            (ok ? Main.inst.okButton : Main.inst.cancelButton).onClick.Invoke();
            Run(() => Count("module: noRemoteCfg") == (ok ? 2 : 3));
        }
        // Neither answer completes a download, and the cards list is not kept.
        Assert.DoesNotContain("module: 1.0", logs.SkipWhile(l => l != "module: noupdate"));
        Assert.False(File.Exists(Util.dataPath + "cards/cardsAssetsList.ini"));
    }
}
