/*
 * Exercises the WeChat and platform glue against stubs that log outgoing JSON requests and record
 * Java calls in AndroidJavaObject.calls. Login and share requests are logged on the default
 * platform and become Java calls once Application.platform is set to Android. Native callbacks are
 * sent to the QPWX object by SendMessage and checked by the Lua calls they log. Image sharing is
 * checked by decoding the JPEG files actually written under Util.dataPath. The iOS SDK gives fixed
 * defaults off-device; on IPhonePlayer it reaches native imports, which throw DllNotFoundException
 * here.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LuaFramework;
using StbImageSharp;
using UnityEngine;
using Xunit;

public class WeiXinTests : GameTest
{
    readonly GameObject qpwx;

    public WeiXinTests()
    {
        StartupScene.Build();
        StartLua();
        Engine.Frame();
        qpwx = GameObject.Find("QPWX");
    }

    [Fact]
    public void LoginSendsTheRequestWithTheKeptRefreshToken()
    {
        Util.SaveToPlayerPrefs("Refresh_Token", "rt0");
        WeiXinUtl.WeiXinLogin(1);
        // Off Android the request is only logged, carrying the refresh token saved in PlayerPrefs.
        Assert.True(Logged("{\"Type\":\"Login\",\"Way\":\"\",\"Url\":\"\",\"Title\":\"\",\"Text\":\"\",\"Path\":\"\",\"ReToken\":\"rt0\"}"));
        Assert.Empty(AndroidJavaObject.calls);

        Application.platform = RuntimePlatform.Android;
        WeiXinUtl.WeiXinLogin(1, true);
        var call = AndroidJavaObject.calls.Single();
        Assert.Equal("WeiXin", call.method);
        // With the extra true argument, the saved token is not sent.
        Assert.Contains("\"ReToken\":\"\"", (string)call.args[0]);
    }

    [Fact]
    public void TheNativeAnswersReachLua()
    {
        WeiXinUtl.WeiXinLogin(2, false, true);
        qpwx.SendMessage("unityToken", "{\"access_token\":\"at\",\"expires_in\":7200,\"refresh_token\":\"rt\",\"openid\":\"oid\",\"scope\":\"s\",\"unionid\":\"uid\"}");
        // A malformed refresh answer does not stop the later info answer from completing the
        // login.
        qpwx.SendMessage("unityRefresh", "not json");
        qpwx.SendMessage("unityInfo", "{\"openid\":\"oid\",\"nickname\":\"Nick\",\"sex\":1,\"language\":\"zh\",\"city\":\"c\",\"province\":\"p\",\"country\":\"CN\",\"headimgurl\":\"http://img\",\"privilege\":[],\"unionid\":\"uid\"}");
        // One Lua call merges the token answer and the user info answer, and the new refresh token
        // replaces the saved one.
        Assert.True(Logged("Game.OnWeiXinResponse(2, at, rt, oid, uid, Nick, http://img, true)"));
        Assert.Equal("rt", Util.GetFromPlayerPrefs("Refresh_Token"));

        qpwx.SendMessage("ResultAndType", "{\"ShareType\":\"Login\",\"errCode\":\"-4\"}");
        qpwx.SendMessage("ResultAndType", "{\"ShareType\":\"friends\",\"errCode\":\"0\"}");
        qpwx.SendMessage("ResultAndType", "{\"ShareType\":\"friend\",\"errCode\":\"0\"}");
        qpwx.SendMessage("ResultAndType", "{\"ShareType\":\"friend\",\"errCode\":\"-2\"}");
        // Share type friends maps to 1 and friend to 2; a friend share with error -2 logs neither
        // a process error nor a share callback.
        Assert.Equal(new[] { "Game.OnWeiXinProcessErr(-4)", "WeiXin.OnShareCallBack(Success, 1)", "WeiXin.OnShareCallBack(Success, 2)" },
            logs.Where(l => l.StartsWith("Game.OnWeiXinProcessErr") || l.StartsWith("WeiXin.")));
    }

    static ImageResult ReadJpeg(string path)
    {
        byte[] jpeg = File.ReadAllBytes(path);
        // Every JPEG begins with the FF D8 start-of-image marker followed by another marker byte.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, jpeg.Take(3));
        return ImageResult.FromMemory(jpeg);
    }

    [Fact]
    public void SharingWritesRealJpegsAndSendsTheShares()
    {
        var icon = new Texture2D(8, 4);
        // A solid red 8×4 icon, packed as a PNG inside a zip so it can stand in as the image.u3d
        // bundle.
        icon.SetPixels32(Enumerable.Repeat(new Color32(200, 10, 10, 255), 32).ToArray());
        using (var png = new MemoryStream())
        {
            new StbImageWriteSharp.ImageWriter().WritePng(icon.GetPixels32().SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray(), 8, 4, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            using (var zip = ZipFile.Open(Root + "/image.u3d", ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("AppIcon.png").Open())
            {
                entry.Write(png.ToArray());
            }
        }
        ResourceManager.AddBundle("image.u3d", AssetBundle.LoadFromFileAsync(Root + "/image.u3d").assetBundle, false);
        WeiXinUtl.WeiXinShare(1, "Title", "Text", "AppIcon", "http://game", 1);
        var image = ReadJpeg(Util.dataPath + "AppIcon.jpg");
        Assert.Equal((8, 4), (image.Width, image.Height));
        // The red channel of 200 may drift through JPEG compression, hence the 180–220 range.
        Assert.InRange(image.Data[0], 180, 220);
        Assert.True(Logged("{\"Type\":\"friend\",\"Way\":\"Web\",\"Url\":\"http://game\",\"Title\":\"Title\",\"Text\":\"Text\",\"Path\":\"" + Util.dataPath + "AppIcon.jpg\",\"ReToken\":\"\"}"));
        WeiXinUtl.WeiXinInvite("Join", "Room 1", "http://room");
        // An invite has no image, so Path is empty.
        Assert.True(Logged("{\"Type\":\"friend\",\"Way\":\"Web\",\"Url\":\"http://room\",\"Title\":\"Join\",\"Text\":\"Room 1\",\"Path\":\"\",\"ReToken\":\"\"}"));

        Screen.width = 64;
        Screen.height = 48;
        WeiXinUtl.WeiXinShareGameResult(2, "Result", 50, 1);
        // The screenshot is taken on the next frame, at the 64×48 screen size set above.
        Engine.Frame();
        image = ReadJpeg(Util.dataPath + "Screenshot.jpg");
        Assert.Equal((64, 48), (image.Width, image.Height));
        Assert.True(Logged("ViewManager.ShowTip(请稍后..., 2)"));
        Assert.True(Logged("{\"Type\":\"friends\",\"Way\":\"Picture\",\"Url\":\"\",\"Title\":\"Result\",\"Text\":\"\",\"Path\":\"" + Util.dataPath + "Screenshot.jpg\",\"ReToken\":\"\"}"));
    }

    [Fact]
    public void PluginsCallTheJavaClass()
    {
        qpwx.GetComponent<QPWX>().Plugins();
        var call = AndroidJavaObject.calls.Single();
        Assert.Equal(("com.moon.galmelin.task.QP2UNITY", "WXCALL"), (call.className, call.method));
        // Plugins starts a WeChat login with false as its second argument.
        Assert.Equal(new object[] { "Login", false }, call.args);
    }

    [Fact]
    public void ClientCallsReachTheActivity()
    {
        AndroidJavaObject.returns["GetDeviceInfo"] = "device";
        AndroidJavaObject.returns["CheckHasInstallAPK"] = 1;
        Client.Init();
        Assert.Equal("device", Client.GetDeviceInfo());
        // No return value is registered for GetMACAddress, so the stub gives null.
        Assert.Null(Client.GetMACAddress());
        Assert.Equal(1, Client.CheckHasInstallAPK("com.pkg"));
        Client.LauchApp("com.pkg", "Main");
        Client.InstallAPK("a.apk");
        Client.PhoneCall("10086");
        Client.SetAliPayInfo("partner", "seller", "key");
        Client.RequestAlixPay("1", "subject", "body", 6.5f, "http://notify");
        Client.RequestUnionPay("2", "tn", "item", 3f);
        Client.RequestWeixinPay("3", "name", 1.5f, "150", "mark", "http://notify", "bid", "bkey");
        Client.GetRoomId();
        // Skips the first recorded call, so the checked list starts with GetMACAddress.
        var calls = AndroidJavaObject.calls.Skip(1).ToList();
        Assert.All(calls, c => Assert.Equal("com.unity3d.player.UnityPlayer.currentActivity", c.className));
        Assert.Equal("GetMACAddress CheckHasInstallAPK LauchApp InstallAPK PhoneCall SetAliPayInfo RequestAlixPay RequestUnionPay RequestWeixinPay GetRoomId",
            string.Join(" ", calls.Select(c => c.method)));
        // Index 6 is RequestAlixPay and index 8 is RequestWeixinPay in the order listed above.
        Assert.Equal(new object[] { "1", "subject", "body", 6.5f, "http://notify" }, calls[6].args);
        Assert.Equal(new object[] { "3", "name", 1.5f, "150", "mark", "http://notify", "bid", "bkey" }, calls[8].args);
    }

    [Fact]
    public void XcodeSdkOffAndOnIPhone()
    {
        var sdk = XcodeSDK.Instance;
        // Off iPhone the SDK returns these fixed values without native calls.
        Assert.Equal(new[] { "", "no iOS", "", "", "" }, new[] { sdk.GetData(), sdk.GetIPhoneUUID(), sdk.GetiOSRoomID(), sdk.GetiOSUserID(), sdk.GetiOSGameID() });
        Assert.Equal(1.0f, sdk.GetMoblieBattery());
        Assert.True(WeiXinUtl.CheckWXUseable());
        var qp = qpwx.GetComponent<QPWX>();
        Application.platform = RuntimePlatform.Android;
        // On Android WebCallBack does not reach a native import.
        qp.WebCallBack();

        Application.platform = RuntimePlatform.IPhonePlayer;
        // Each call now goes to a native library that is not loaded here, so the exception shows
        // the iOS path was taken.
        Assert.Throws<DllNotFoundException>(() => sdk.GetData());
        Assert.Throws<DllNotFoundException>(() => WeiXinUtl.CheckWXUseable());
        Assert.Throws<DllNotFoundException>(() => qp.WebCallBack());
    }
}
