using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace U8SDK
{
    /// <summary>
    /// Where the channel SDK's events arrive: the script on the object "SDKCallback", which the
    /// Android side sends its answers to (UnitySendMessage). SDKWrapper.Init sets the handlers.
    /// </summary>
    public class SDKCallback : MonoBehaviour
    {
        public static SDKCallback Instance
        {
            get
            {
                var obj = GameObject.Find("SDKCallback") ?? new GameObject("SDKCallback", typeof(SDKCallback));
                return obj.GetComponent<SDKCallback>();
            }
        }

        public SDKAuthSucHandler OnAuthSuccess;
        public SDKLoginHandler OnSDKLogin;
        public SDKLogoutHandler OnLogout;
        public SDKSwitchLoginHandler OnSwitchLogin;

        void OnLoginSuc(string json)
        {
            var result = ParseLoginResult(json, false);
            if (result != null && OnAuthSuccess != null)
                OnAuthSuccess(result);
        }

        void OnSwitchLoginSuc(string json)
        {
            var result = ParseLoginResult(json, true);
            if (result != null && OnSwitchLogin != null)
                OnSwitchLogin(result);
        }

        void OnSDKLoginData(string data)
        {
            if (OnSDKLogin != null)
                OnSDKLogin(data);
        }

        void OnLogoutSuc(string msg)
        {
            if (OnLogout != null)
                OnLogout();
        }

        /// <summary>
        /// The answer's SDKLoginResult fields, kept as the wrapper's LoginResult before a handler
        /// runs; an answer that is no JSON object is logged and gives null.
        /// </summary>
        static SDKLoginResult ParseLoginResult(string json, bool isSwitchAccount)
        {
            var dataMap = Json.Deserialize(json) as Dictionary<string, object>;
            if (dataMap == null)
            {
                Debug.LogError("the login answer is no JSON object: " + json);
                return null;
            }
            SDKLoginResult data = new SDKLoginResult();
            data.isSwitchAccount = isSwitchAccount;
            foreach (var field in typeof(SDKLoginResult).GetFields())
            {
                if (field.FieldType == typeof(string) && dataMap.ContainsKey(field.Name))
                    field.SetValue(data, dataMap[field.Name].ToString());
            }
            SDKWrapper.Instance.LoginResult = data;
            return data;
        }
    }
}
