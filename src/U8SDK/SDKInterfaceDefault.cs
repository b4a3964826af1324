/*
 * Implements the SDK interface for platforms other than Android and iPhone. Most capabilities
 * report false or do nothing, and the config text is fixed. Login posts app and channel IDs with
 * an MD5 signature to the configured auth URL from a coroutine, parses the JSON reply and, on
 * state "1", stores the result in SDKWrapper and raises its auth callback directly. SwitchUser
 * raises the logout callback through SDKCallback.
 */
using System.Collections.Generic;
using LuaFramework;
using MiniJSON;
using UnityEngine;

namespace U8SDK
{
    class SDKInterfaceDefault : SDKInterface
    {

        public SDKInterfaceDefault()
        {

        }

		public int GetChannelID()
		{
            return GlobalConfig.GetChannelID();
		}

		public string GetGlobalConfig()
		{
		    // Fixed config text in key=value lines, returned in place of a channel-supplied
		    // configuration file.
		    return @"U8_SDK_VERSION_CODE=1
U8_Channel=0
U8_APPID=1
U8_APPKEY = YOUR_APP_KEY
U8_AUTH_URL = http://sdk-server.example:8080/u8server/user/getToken
U8_ORDER_URL = http://sdk-server.example:8080/u8server/pay/getOrderID";
		}

		public void InitSDK()
		{
		    
		}

        public bool IsSupportExit()
        {
            return false;
        }

        public bool IsSupportLogout()
        {
            return false;
        }

        public bool IsSupportUserCenter()
        {
            return false;
        }

        public bool IsSDKShowSplash()
        {
            return false;
        }

        public string getSDKVersionCode()
        {
            return GlobalConfig.GetSDKVersionCode();
        }

        /// <summary>
        /// The coroutine runs on Main.inst, so that object must exist before Login is called.
        /// </summary>
        public void Login()
        {
            Debug.Log("now to login....");
            string url = GlobalConfig.GetU8ServerAuthUrl();
            int appID = GlobalConfig.GetAppID();
            int channelID = GlobalConfig.GetChannelID();
            string appKey = GlobalConfig.GetAppKey();
            Main.inst.StartCoroutine(reqLogin(url, appID, channelID, appKey));
        }

        System.Collections.IEnumerator reqLogin(string url, int appID, int channelID, string appKey)
        {
            WWWForm form = new WWWForm();
            form.AddField("appID", appID);
            form.AddField("channelID", channelID);
            form.AddField("extension", "test");
            form.AddField("sdkVersionCode","1");

            // The signed text is each name=value pair appended with no separators, followed by the
            // app key; its MD5 is lowercased before sending.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("appID=").Append(appID)
                .Append("channelID=").Append(channelID)
                .Append("extension=").Append("test")
                .Append(appKey);

            string sign = Util.Md5(sb.ToString()).ToLower();

            form.AddField("sign", sign);

            using (WWW www = new WWW(url, form))
            {
                yield return www;
                // On a network error only a log is written; no callback fires, so callers waiting
                // for auth get nothing.
                if (www.error != null)
                {
                    Debug.LogError("req login error:" + www.error);
                    yield break;
                }
                string ret = www.text;
                Debug.Log("req login success:" + ret);
                var jsonParsed = Json.Deserialize(ret);
                if (jsonParsed != null)
                {
                    var jsonMap = jsonParsed as Dictionary<string, object>;
                    // Only state "1" counts as success; data keys that are missing leave the
                    // matching result fields unset.
                    if (jsonMap.ContainsKey("state") && jsonMap["state"].ToString() == "1")
                    {
                        var dataMap = jsonMap["data"] as Dictionary<string, object>;
                        SDKLoginResult data = new SDKLoginResult();
                        data.isSwitchAccount = false;
                        if (dataMap.ContainsKey("userID"))
                        {
                            data.userID = dataMap["userID"].ToString();
                        }
                        if (dataMap.ContainsKey("sdkUserID"))
                        {
                            data.sdkUserID = dataMap["sdkUserID"].ToString();
                        }
                        if (dataMap.ContainsKey("username"))
                        {
                            data.username = dataMap["username"].ToString();
                        }
                        if (dataMap.ContainsKey("sdkUserName"))
                        {
                            data.sdkUsername = dataMap["sdkUserName"].ToString();
                        }
                        if (dataMap.ContainsKey("token"))
                        {
                            data.token = dataMap["token"].ToString();
                        }

                        // The result is stored before the callback so handlers can read
                        // SDKWrapper.Instance.LoginResult.
                        SDKWrapper.Instance.LoginResult = data;
                        if (SDKWrapper.Instance.OnAuthSuccess != null)
                            SDKWrapper.Instance.OnAuthSuccess(data);
                    }
                }
            }
        }

		public void Logout()
		{
		}

		public void Pay(SDKPayParams data)
		{
			Debug.Log("now to pay....");
		}

		public void SDKExit()
		{
			// Quits the application directly since no channel exit dialog exists here.
			Application.Quit();
		}

		public void ShowUserCenter()
		{
		}

		public void SubmitGameData(SDKExtraGameData data)
		{
		}

		public void SwitchUser()
		{
		    // SDKWrapper.Init routes this SDKCallback handler to the wrapper's OnSDKLogout.
		    if (SDKCallback.Instance.OnLogout != null)
		        SDKCallback.Instance.OnLogout();
		}
    }
}
