/*
 * Wraps native functions linked into the iOS build for init, user data storage, device ID and
 * info, battery level and room, user and game IDs. Each wrapper calls its native function only
 * when running as an iPhone player and otherwise returns a fallback: an empty string, "no iOS" for
 * the device ID, or 1.0 for battery. Instance is assigned and initialized by XcodeSDKManager in
 * Awake.
 */
using System.Runtime.InteropServices;
using System.Threading;
using ThreadPriority = System.Threading.ThreadPriority;
using UnityEngine;

public class XcodeSDK {
    /// <summary>
    /// Assigned from outside the class; null until XcodeSDKManager.Awake runs.
    /// </summary>
    public static XcodeSDK Instance;

    /// <summary>
    /// "__Internal" binds to functions linked statically into the iOS player, which exist only in
    /// iOS builds.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void SDKInit(string callbackPath);

    [DllImport("__Internal")]
    private static extern void PressTestButton();

    [DllImport("__Internal")]
    private static extern void SaveUserData(string data);

    [DllImport("__Internal")]
    private static extern string GetUserData();

    [DllImport("__Internal")]
    private static extern string DeletUserData();

    [DllImport("__Internal")]
    private static extern string GetIOSUUID();

    [DllImport("__Internal")]
    private static extern string GetIOSDevInfo();

    [DllImport("__Internal")]
    private static extern float GetBattery();

    [DllImport("__Internal")]
    private static extern string getRoomID();

    [DllImport("__Internal")]
    private static extern string getUserID();

    [DllImport("__Internal")]
    private static extern string getGameID();

    /// <summary>
    /// The callback name is handed to the native side at init; XcodeSDKManager passes its callback
    /// field here.
    /// </summary>
    public void Init(string callback) {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            SDKInit(callback);
        }
    }

    public void TestButton() {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PressTestButton();
        }
    }

    public void SaveData(string data) {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            SaveUserData(data);
        }
    }

    public string GetData() {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = GetUserData();
        }
        return result;
    }

    public string GetIPhoneUUID() {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = GetIOSUUID();
        }
        else {
            // Off iOS this returns a fixed marker text instead of an empty string.
            result = "no iOS";
        }
        return result;
    }

    public string GetDevInfo()
    {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = GetIOSDevInfo();
        }
        // Logs at error level on every call, including the empty result off iOS.
        Debug.LogError("xcodemanager获取设备信息:" + result);
        return result;
    }

    public float GetMoblieBattery() {
        // Off iOS the battery level reads as 1.0.
        float result = 1.0f;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = GetBattery();
        }
        return result;
    }

    public string GetiOSRoomID()
    {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = getRoomID();
        }
        return result;
    }
    public string GetiOSUserID()
    {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = getUserID();
        }
        return result;
    }
    public string GetiOSGameID()
    {
        string result = string.Empty;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            result = getGameID();
        }
        return result;
    }
}
