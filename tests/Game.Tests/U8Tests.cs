/*
 * Tests SDKWrapper on each platform. On the default platform it logs in and requests orders from
 * an account server over HTTP. On Android each call goes to AndroidJavaObject, whose calls list
 * records method names and arguments and whose returns table supplies answers. On iPhone the calls
 * answer empty. SDK results arrive as messages sent to the SDKCallback GameObject and are passed
 * to the handlers set on the wrapper. StartGameThrough routes HTTP through a proxy so the
 * configured server host reaches the local account server, and Dispose restores the default proxy
 * so later tests are unaffected.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using LuaFramework;
using Servers;
using U8SDK;
using UnityEngine;
using Xunit;

public class U8Tests : GameTest
{
    const string AppKey = "YOUR_APP_KEY";
    /// <summary>
    /// The default proxy is process-wide, so it is saved here and put back in Dispose.
    /// </summary>
    readonly IWebProxy proxy = HttpClient.DefaultProxy;

    public override void Dispose()
    {
        HttpClient.DefaultProxy = proxy;
        base.Dispose();
    }

    /// <summary>The game started, and the config's sdk-server host pointed at a stand-in by the proxy setting.</summary>
    void StartGameThrough(string proxyUrl)
    {
        // With bypassOnLocal set, only non-local hosts such as the configured server host go to
        // the proxy address.
        HttpClient.DefaultProxy = new WebProxy(proxyUrl, true);
        StartupScene.Build();
        Run(() => Logged("Lua Main: the game starts"));
        LuaManager.inst.lua.DoString("function OnLogin(r) print('Lua login: ' .. r.userID) end");
        // Lua's OnLogin becomes the auth-success handler, so a login that reaches Lua prints "Lua
        // login: " followed by the userID.
        SDKWrapper.Instance.OnAuthSuccess = (SDKAuthSucHandler)DelegateFactory.CreateDelegate(typeof(SDKAuthSucHandler), LuaManager.inst.lua.GetFunction("OnLogin"));
    }

    [Fact]
    public void InitPicksTheSdkByPlatformAndForwardsItsCallbacks()
    {
        SDKWrapper.Instance.Init();
        // On the default platform the channel is 0 and no Android call is made.
        Assert.Equal(0, SDKWrapper.Instance.GetChannelID());
        Assert.Empty(AndroidJavaObject.calls);
        string events = "";
        SDKWrapper.Instance.OnAuthSuccess = r => events += "auth " + r.userID + ";";
        SDKWrapper.Instance.OnSDKLogin = s => events += "login " + s + ";";
        SDKWrapper.Instance.OnSDKLogout = () => events += "logout;";
        SDKWrapper.Instance.OnSwitchLogin = r => events += "switch " + r.userID + ";";
        var callback = GameObject.Find("SDKCallback");
        // Each message names a callback method. JSON answers become login results, and the login
        // data string passes through unchanged. The switch answer also marks the stored result as
        // a switched account.
        callback.SendMessage("OnLoginSuc", "{\"userID\":\"1\"}");
        callback.SendMessage("OnSDKLoginData", "2");
        callback.SendMessage("OnLogoutSuc", "");
        callback.SendMessage("OnSwitchLoginSuc", "{\"userID\":\"3\"}");
        Assert.Equal("auth 1;login 2;logout;switch 3;", events);
        Assert.True(SDKWrapper.Instance.LoginResult.isSwitchAccount);

        Application.platform = RuntimePlatform.Android;
        SDKWrapper.Instance.Init();
        // Android's Init makes exactly one call, initSDK.
        Assert.Equal("initSDK", AndroidJavaObject.calls.Single().method);
    }

    [Fact]
    public void DefaultLoginAndOrder()
    {
        using (var server = new AccountServer(AppKey))
        {
            StartGameThrough(server.Url);
            SDKWrapper.Instance.Login();
            Run(() => Logged("Lua login: 1001"));
            var form = server.received.Single();
            // The form sends the app, channel, extension and SDK version. sign is the MD5 of the
            // first three as key=value pairs in that order, followed by the app key.
            Assert.Equal(new[] { "1", "0", "test", "1" }, new[] { form["appID"], form["channelID"], form["extension"], form["sdkVersionCode"] });
            Assert.Equal(Util.Md5("appID=1channelID=0extension=test" + AppKey), form["sign"]);
            Assert.Equal("sdk1001", SDKWrapper.Instance.LoginResult.sdkUserID);

            var pay = new SDKPayParams { productId = "p1", productName = "金币 x10", productDesc = "coins", price = 6, roleId = "r", roleName = "Role", serverId = "s1", serverName = "S1" };
            SDKPayParams answered = null;
            // ReqOrder fills in the same SDKPayParams with the order ID and extension, then passes
            // it to the callback.
            SDKWrapper.Instance.ReqOrder("http://sdk-server.example:8080/u8server/pay/getOrderID", AppKey, pay, p => answered = p);
            Run(() => answered != null);
            Assert.Same(pay, answered);
            Assert.Equal("1002", pay.orderID);
            // A price of 6 is sent as money 600.
            Assert.Equal("money=600", pay.extension);
            Assert.Equal("600", server.received.Last()["money"]);
        }
    }

    [Fact]
    public void OnAndroidTheChannelLoginAnswerArrivesAndTheOrderGoesToTheActivity()
    {
        using (var server = new AccountServer(AppKey))
        {
            Application.platform = RuntimePlatform.Android;
            StartGameThrough(server.Url);
            var callback = GameObject.Find("SDKCallback");
            // An answer that is not JSON is logged and not forwarded, so Lua sees only the second
            // answer.
            callback.SendMessage("OnLoginSuc", "not json");
            Assert.True(Logged("the login answer is no JSON object: not json"));
            callback.SendMessage("OnLoginSuc", "{\"userID\":\"u77\",\"sdkUserID\":\"s77\",\"token\":\"t77\"}");
            Assert.Equal(1, Count("Lua login"));
            Assert.True(Logged("Lua login: u77"));
            Assert.Equal("t77", SDKWrapper.Instance.LoginResult.token);

            // Passing Pay as the callback sends the filled-in params on to the Android activity as
            // JSON that holds the order ID.
            SDKWrapper.Instance.ReqOrder("http://sdk-server.example:8080/u8server/pay/getOrderID", AppKey, new SDKPayParams { productId = "p1", price = 6 }, SDKWrapper.Instance.Pay);
            Run(() => AndroidJavaObject.calls.Any(c => c.method == "pay"));
            // The order request carries the userID from the last login.
            Assert.Equal("u77", server.received.Single()["userID"]);
            Assert.Contains("\"orderID\":\"1001\"", (string)AndroidJavaObject.calls.Last().args[0]);
        }
    }

    [Fact]
    public void LoginFailures()
    {
        // The account server signs with another key. The CDN server is later used as the proxy,
        // and it answers the login path with 404.
        using (var server = new AccountServer("another key"))
        using (var cdn = new CdnServer(Root))
        {
            StartGameThrough(server.Url);
            SDKWrapper.Instance.LoginResult = null;
            SDKWrapper.Instance.Login();
            Run(() => Logged("req login success:"));
            // With the mismatched key the HTTP request succeeds, but its answer holds state 2.
            Assert.Contains("\"state\":2", logs.Last(l => l.Contains("req login success:")));
            HttpClient.DefaultProxy = new WebProxy(cdn.Url, true);
            SDKWrapper.Instance.Login();
            Run(() => Logged("req login error:404"));
            Assert.False(Logged("Lua login"));
            // Neither failure reaches Lua or sets a login result, so the null set before the first
            // login stays.
            Assert.Null(SDKWrapper.Instance.LoginResult);
        }
    }

    [Fact]
    public void TheRestOfTheDefaultSdk()
    {
        SDKWrapper.Instance.Init();
        Assert.Equal("1", GlobalConfig.GetSDKVersionCode());
        // The default SDK supports none of exit, logout, user center or splash.
        Assert.False(SDKWrapper.Instance.IsSupportExit() || SDKWrapper.Instance.IsSupportLogout() || SDKWrapper.Instance.IsSupportUserCenter() || SDKWrapper.Instance.IsSDKShowSplash());
        bool loggedOut = false;
        SDKWrapper.Instance.OnSDKLogout = () => loggedOut = true;
        // On the default SDK, SwitchUser calls the logout handler.
        SDKWrapper.Instance.SwitchUser();
        Assert.True(loggedOut);
        SDKWrapper.Instance.Pay(new SDKPayParams());
        Assert.True(Logged("now to pay...."));
        // SDKExit asks the engine to quit.
        SDKWrapper.Instance.SDKExit();
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void OnAndroidEachCallReachesTheActivity()
    {
        Application.platform = RuntimePlatform.Android;
        // returns maps an Android method name to its answer; an Exception value makes that call
        // throw with the given text.
        AndroidJavaObject.returns["getChannelID"] = 5;
        AndroidJavaObject.returns["isSupportExit"] = new System.Exception("java.lang.NoSuchMethodError");
        var w = SDKWrapper.Instance;
        w.Init();
        w.Login();
        w.Logout();
        w.SwitchUser();
        w.ShowUserCenter();
        Assert.Equal(5, w.GetChannelID());
        w.Pay(new SDKPayParams { productId = "p1", price = 6 });
        w.SubmitGameData(new SDKExtraGameData());
        w.SDKExit();
        // A throwing call gives false, and the exception text is logged.
        Assert.False(w.IsSupportExit());
        Assert.True(Logged("java.lang.NoSuchMethodError"));
        // Every call is recorded in order, the throwing one included, so index 6 is pay and index
        // 7 is submitGameData.
        Assert.Equal("initSDK login logout switchUser showUserCenter getChannelID pay submitGameData sdkExit isSupportExit",
            string.Join(" ", AndroidJavaObject.calls.Select(c => c.method)));
        string payJson = (string)AndroidJavaObject.calls[6].args[0];
        Assert.Contains("\"productId\":\"p1\"", payJson);
        Assert.Contains("\"price\":6", payJson);
        // An empty SDKExtraGameData is sent as "{}".
        Assert.Equal("{}", AndroidJavaObject.calls[7].args[0]);
    }

    [Fact]
    public void OnIPhoneTheSdkAnswersEmpty()
    {
        Application.platform = RuntimePlatform.IPhonePlayer;
        SDKWrapper.Instance.Init();
        SDKWrapper.Instance.Login();
        Assert.Equal(0, SDKWrapper.Instance.GetChannelID());
        Assert.Equal("", SDKWrapper.Instance.GetGlobalConfig());
        Assert.False(SDKWrapper.Instance.IsSupportExit());
        Assert.Empty(AndroidJavaObject.calls);
    }
}
