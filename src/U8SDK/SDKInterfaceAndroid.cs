/*
 * Implements the SDK interface on Android by calling same-named Java methods on the current Unity
 * player activity. Each public method forwards to one of two helpers, which log any exception and
 * continue, so failed calls return the type's default value instead of throwing. Parameter objects
 * are serialized to JSON before crossing into Java.
 */
using System;
using UnityEngine;

namespace U8SDK
{
    class SDKInterfaceAndroid : SDKInterface
    {
        /// <summary>
        /// The current activity, fetched once at construction; every call goes through this object.
        /// </summary>
        AndroidJavaObject jo;
        
        public SDKInterfaceAndroid()
        {
            using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        /// <summary>
        /// On any exception the error is logged and default(T) is returned, so callers see 0, false
        /// or null and cannot tell failure from a real result.
        /// </summary>
        private T SDKCall<T>(string method, params object[] param)
        {
            try
            {
                return jo.Call<T>(method, param);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return default(T);
        }

        /// <summary>
        /// Void variant with the same logging behaviour; failures are silent to the caller.
        /// </summary>
        private void SDKCall(string method, params object[] param)
        {
            try
            {
                jo.Call(method, param);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void InitSDK()
        {
            SDKCall("initSDK");
        }

        public int GetChannelID()
        {
            return SDKCall<int>("getChannelID");
        }

        public string GetGlobalConfig()
        {
            return SDKCall<string>("getGlobalConfig");
        }

        public void Login()
        {
            SDKCall("login");
        }

        public void loginCustom(string customData)
        {
            SDKCall("loginCustom", customData); 
        }

        public void SwitchUser()
        {
            SDKCall("switchUser");
        }

        public void Logout()
        {
            SDKCall("logout");
        }

        public void ShowUserCenter()
        {
            SDKCall("showUserCenter");
        }

        public void SubmitGameData(SDKExtraGameData data)
        {
            SDKCall("submitGameData", data.toJSON());
        }

        public void SDKExit()
        {
            SDKCall("sdkExit");
        }

        public bool IsSupportExit()
        {
            return SDKCall<bool>("isSupportExit");
        }

        public bool IsSupportLogout()
        {
            return SDKCall<bool>("isSupportLogout");
        }

        public bool IsSupportUserCenter()
        {
            return SDKCall<bool>("isSupportUserCenter");
        }

        public bool IsSDKShowSplash()
        {
            return SDKCall<bool>("isSDKShowSplash");
        }

        public string getSDKVersionCode()
        {
            return SDKCall<string>("getSDKVersionCode");
        }

        public void Pay(SDKPayParams data)
        {
            SDKCall("pay", data.toJSON());
        }
    }
}
