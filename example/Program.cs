// The start: the engine's part of starting the game. The player loads the startup scene and runs
// frames; here the scene is built in code, on the engine stand-in, and frames run until
// Application.Quit or the given number of seconds (dotnet run --project example -- 20).
using System;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;

public static class StartupScene
{
    /// <summary>
    /// The splash (lanch) with its picture, the inactive main object with Main and its message box,
    /// QPWX with the platform scripts, and GameManager with the iOS bridge its callback names.
    /// </summary>
    public static void Build()
    {
        var splash = new GameObject("Splash").AddComponent<lanch>();
        splash._mainPic = new GameObject("MainPic");
        splash._mainPic.SetActive(false);
        var canvas = new GameObject("Canvas");
        canvas.transform.SetParent(splash._mainPic.transform);
        var view = new GameObject("SplashView");
        view.transform.SetParent(canvas.transform);
        foreach (string name in new[] { "Logo", "Tip" })
        {
            new GameObject(name, typeof(RectTransform), typeof(Text)).transform.SetParent(view.transform);
        }

        splash._main = new GameObject("Main");
        splash._main.SetActive(false);
        var main = splash._main.AddComponent<Main>();
        main.msgBox = new GameObject("MsgBox");
        main.msgBox.SetActive(false);
        main.msgBox.transform.SetParent(splash._main.transform);
        main.msgText = Child<Text>(main.msgBox, "Tip");
        main.okButton = Child<Button>(main.msgBox, "OK");
        main.cancelButton = Child<Button>(main.msgBox, "Cancel");

        new GameObject("QPWX", typeof(QPWX), typeof(WeiXinUtl), typeof(VoiceChatUtl));
        new GameObject("GameManager", typeof(XcodeSDKManager));
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name, typeof(RectTransform), typeof(T));
        child.transform.SetParent(parent.transform);
        return child.GetComponent<T>();
    }
}

public static class Program
{
    static string Active(string name)
    {
        return GameObject.Find(name) == null ? "hidden" : "shown";
    }

    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0]) : 10;
        StartupScene.Build();
        string shown = "";
        Engine.Run(seconds, () =>
        {
            // What the player would see: which of the start's objects are up, and the splash's alpha.
            var logo = GameObject.Find("Logo");
            string now = string.Format("Splash {0}, MainPic {1}, Main {2}, splash alpha {3}",
                Active("Splash"), Active("MainPic"), Active("Main"), logo == null ? "-" : logo.GetComponent<Text>().alpha.ToString("F1"));
            if (now != shown) Console.WriteLine("host: at " + Time.time.ToString("F2") + " s: " + (shown = now));
        });
        Console.WriteLine(Engine.QuitRequested ? "host: the game quit" : "host: stopped after " + seconds + " s");
    }
}
