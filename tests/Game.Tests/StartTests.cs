/*
 * Follows the startup scene from the splash to Lua's Main. The first start copies the packaged
 * list and lua bundle into the data folder, and a second start reuses them. A package whose list
 * names a bundle it lacks makes the game wait at a message box when the network is a carrier
 * network. MissingBundle builds that case and returns the CDN server, which the caller must
 * dispose. LoadTimeIsMeasured checks the file in which GameManager keeps the measured load time.
 */
using System.IO;
using System.Linq;
using LuaFramework;
using Servers;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheSplashFadesInThenLuaMainRunsAndASecondStartCopiesNothing()
    {
        StartupScene.Build();
        Run(() => GameObject.Find("MainPic") != null);
        var logo = GameObject.Find("Logo").GetComponent<UnityEngine.UI.Text>();
        // This is read while the splash is still fading in; by the time Lua's Main runs, the alpha
        // has reached 1.5.
        Assert.InRange(logo.alpha, 0.35f, 0.37f);
        Run(() => Logged("Lua Main: the game starts"));
        Assert.Equal(1.5f, logo.alpha);
        Assert.Null(GameObject.Find("Splash"));
        Assert.NotNull(GameObject.Find("Main"));
        Assert.True(File.Exists(Util.dataPath + "AssetsList.ini"));
        Assert.Equal(File.ReadAllBytes(Packaged + "/lua.u3d"), File.ReadAllBytes(Util.dataPath + "lua.u3d"));
        // The write time is kept so the test can show that the second start leaves the copy
        // untouched.
        var copied = File.GetLastWriteTimeUtc(Util.dataPath + "lua.u3d");
        GameObject.Find("GameManager").SendMessage("GetUserDataCallBack", "user data");
        Assert.True(Logged("Get Data=user data"));

        Restart();
        StartupScene.Build();
        Run(() => Logged("Lua Main: the game starts"));
        // The second start extracts nothing and instead logs the bundle path in the data folder.
        Assert.False(Logged("ExtractFileTo"));
        Assert.True(Logged("1111Util.dataPath + name:" + Util.dataPath + "lua.u3d"));
        Assert.Equal(copied, File.GetLastWriteTimeUtc(Util.dataPath + "lua.u3d"));
    }

    /// <summary>A package whose list names a bundle it lacks, to be had from the CDN stand-in.</summary>
    CdnServer MissingBundle(bool inCdn)
    {
        string cdn = Root + "/cdn";
        Directory.CreateDirectory(cdn);
        if (inCdn) WriteLuaBundle(cdn + "/extra.u3d", "");
        var server = new CdnServer(cdn);
        Package("AssetsUrl=" + server.Url + "\nAssetsVersion=1\nlua.u3d=1\nextra.u3d=1\n");
        // The base class sets a local network. A carrier network is what makes this start stop at
        // the message box before any download.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        StartupScene.Build();
        Run(() => Main.inst != null && Main.inst.isShowMsgBox);
        return server;
    }

    [Fact]
    public void OffWifiCancelQuits()
    {
        using (MissingBundle(true))
        {
            Main.inst.cancelButton.onClick.Invoke();
            Run(() => Engine.QuitRequested);
            // Cancelling leads to a quit, and the missing bundle is never saved.
            Assert.False(File.Exists(Util.dataPath + "extra.u3d"));
        }
    }

    [Fact]
    public void OffWifiOkDownloadsAndAFailedDownloadIsRetried()
    {
        using (var cdn = MissingBundle(false))
        {
            Main.inst.okButton.onClick.Invoke();
            Run(() => Main.inst.isShowMsgBox);
            // extra.u3d is not on the CDN at first, so OK ends in the failure message. Once the
            // file is written, a second OK fetches it, making two requests for it in all.
            Assert.Contains("下载更新失败", Main.inst.msgText.text);
            WriteLuaBundle(Root + "/cdn/extra.u3d", "");
            Main.inst.okButton.onClick.Invoke();
            Run(() => Logged("Lua Main: the game starts"));
            Assert.True(File.Exists(Util.dataPath + "extra.u3d"));
            Assert.Equal(2, cdn.requested.Count(p => p == "/extra.u3d"));
        }
    }

    [Fact]
    public void LoadTimeIsMeasured()
    {
        // With no saved time, BeginLoadTime gives 5000. After EndLoadTime writes the measured
        // value, it returns that value instead.
        Assert.Equal(5000, GameManager.BeginLoadTime());
        GameManager.EndLoadTime();
        int measured = int.Parse(File.ReadAllText(Util.dataPath + "loadTime.txt"));
        Assert.InRange(measured, 0, 4999);
        Assert.Equal(measured, GameManager.BeginLoadTime());
    }
}
