/*
 * Single entry point for the platform SDK. Init picks the Android, iPhone or default
 * implementation and routes SDKCallback's events to this wrapper's public handlers, then
 * initializes the SDK. Most methods forward to the chosen implementation, so Init must run before
 * them. ReqOrder posts a signed order request, built from LoginResult and the pay parameters, and
 * on success fills in the order ID and extension before invoking the caller's callback.
 */
using System.Collections;
using System.Collections.Generic;
using LuaFramework;
using MiniJSON;
using UnityEngine;

namespace U8SDK{
    public class SDKWrapper
    {
        /// <summary>
        /// Created on first access to Instance and shared afterwards.
        /// </summary>
        static SDKWrapper _instance = null;
        public static SDKWrapper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SDKWrapper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Handlers the game assigns; the routing lambdas set in Init invoke them when SDKCallback
        /// fires.
        /// </summary>
        public SDKAuthSucHandler OnAuthSuccess;
        public SDKLoginHandler OnSDKLogin;
        public SDKLogoutHandler OnSDKLogout;
        public SDKSwitchLoginHandler OnSwitchLogin;

        /// <summary>
        /// Null until Init runs; every forwarding method dereferences it.
        /// </summary>
        SDKInterface sdk;
        SDKLoginResult loginResult;
        public SDKWrapper () {
        }

        /// <summary>
        /// 初始化SDK
        /// </summary>
        public void Init()
        {
            
            // Android and iPhone get their native bridges; every other platform, including the
            // editor, uses the default implementation.
            if (Application.platform == RuntimePlatform.Android)
                sdk = new SDKInterfaceAndroid();
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
                sdk = new SDKInterfaceIOS();
            else
                sdk = new SDKInterfaceDefault();
            // The lambdas read the wrapper's handler fields when they fire, so handlers assigned
            // after Init are still called.
            SDKCallback.Instance.OnAuthSuccess = result =>
            {
                if(OnAuthSuccess!=null)
                {
                    OnAuthSuccess(result);
                }
            };
            SDKCallback.Instance.OnSDKLogin = result =>
            {
                if(OnSDKLogin!=null)
                {
                    OnSDKLogin(result);
                }
            };

            SDKCallback.Instance.OnLogout = () =>
            {
                if(OnSDKLogout != null)
                {
                    OnSDKLogout();
                }
            };

            SDKCallback.Instance.OnSwitchLogin = (result) =>
            {
                if(OnSwitchLogin!=null)
                {
                    OnSwitchLogin(result);
                }
            };
            // The SDK is initialized only after the callbacks are routed, so events it raises are
            // not lost.
            sdk.InitSDK();
        }

        /// <summary>
        /// 获取渠道ID
        /// </summary>
        public int GetChannelID()
        {
            return sdk.GetChannelID();
        }

        /// <summary>
        /// 获取global_config.properties配置文件的内容
        /// </summary>
        public string GetGlobalConfig()
        {
            string config = sdk.GetGlobalConfig();
            Debug.Log("the global config is ");
            return config;
        }

        /// <summary>
        /// Set by a successful login; reqOrder reads its userID, so it must be set before ReqOrder
        /// or a null reference is thrown.
        /// </summary>
        public SDKLoginResult LoginResult { get; set; }


        /// <summary>
        /// 是否支持退出功能
        /// </summary>
        public bool IsSupportExit()
        {
            return sdk.IsSupportExit();
        }

        /// <summary>
        /// 是否支持登出功能
        /// </summary>
        public bool IsSupportLogout()
        {
            return sdk.IsSupportLogout();
        }

        /// <summary>
        /// 是否支持用户中心功能
        /// </summary>
        public bool IsSupportUserCenter()
        {
            return sdk.IsSupportUserCenter();
        }

        /// <summary>
        /// 是否SDK显示Splash
        /// </summary>
        public bool IsSDKShowSplash()
        {
            return sdk.IsSDKShowSplash();
        }

        /// <summary>
        /// 登录
        /// </summary>
        public void Login()
        {
            sdk.Login();
        }

        /// <summary>
        /// 登出(注销)
        /// </summary>
        public void Logout()
        {
            sdk.Logout();
        }

        /// <summary>
        /// 支付
        /// </summary>
        public void Pay(SDKPayParams data)
        {
            sdk.Pay(data);
        }

        /// <summary>
        /// SDK退出
        /// </summary>
        public void SDKExit()
        {
            sdk.SDKExit();
        }

        /// <summary>
        /// 用户中心
        /// </summary>
        public void ShowUserCenter()
        {
            sdk.ShowUserCenter();
        }

        /// <summary>
        /// 游戏角色数据提交
        /// </summary>
        public void SubmitGameData(SDKExtraGameData data)
        {
            sdk.SubmitGameData(data);
        }

        /// <summary>
        /// 切换账号
        /// </summary>
        public void SwitchUser()
        {
            sdk.SwitchUser();
        }

        /// <summary>
        /// 请求服务器创建订单
        /// </summary>
        /// <param name="url">创建订单的服务器URL，一般通过{GetGlobalConfig()}方法得到</param>
        /// <param name="appkey">服务器与U8Server通信的AppKey，一般通过{GetGlobalConfig()}方法得到</param>
        /// <param name="data">支付参数</param>
        /// <param name="callback">创建订单后的回调</param>
        public void ReqOrder(string url, string appkey, SDKPayParams data, System.Action<SDKPayParams> callback)
        {
            // Runs as a coroutine on Main.inst; the callback fires later, and only on success.
            Main.inst.StartCoroutine(reqOrder(url, appkey, data, callback));
        }

        IEnumerator reqOrder(string url, string appkey, SDKPayParams payData, System.Action<SDKPayParams> callback)
        {
            Debug.Log("req order url is " + url);
            WWWForm form = new WWWForm();
            form.AddField("userID", SDKWrapper.Instance.LoginResult.userID);
            form.AddField("productID", payData.productId);
            form.AddField("productName", payData.productName);
            form.AddField("productDesc", payData.productDesc);
            // Money is price times 100, e.g. price 6 is sent as 600; the same value is used in the
            // signature.
            form.AddField("money", payData.price * 100);
            form.AddField("roleID", payData.roleId);
            form.AddField("roleName", payData.roleName);
            form.AddField("serverID", payData.serverId);
            form.AddField("serverName", payData.serverName);
            form.AddField("extension", "none");
            form.AddField("signType", "md5");
            // The signature covers the same values as the form fields, in the order generateSign
            // builds them.
            string sign = generateSign(SDKWrapper.Instance.LoginResult.userID, payData, appkey);
            form.AddField("sign", sign);

            using (WWW www = new WWW(url, form))
            {
                yield return www;
                if (www.error != null)
                {
                    Debug.LogError("req order error:" + www.error);
                    yield break;
                }

                string ret = www.text;
                Debug.Log("req order success:" + ret);
                var jsonParsed = Json.Deserialize(ret);
                if (jsonParsed != null)
                {
                    var jsonMap = jsonParsed as Dictionary<string, object>;
                    // The callback fires only when state is "1"; network errors and other states
                    // end with just a log line.
                    if (jsonMap.ContainsKey("state") && jsonMap["state"].ToString() == "1")
                    {
                        var dataMap = jsonMap["data"] as Dictionary<string, object>;
                        if (dataMap.ContainsKey("orderID"))
                        {
                            payData.orderID = dataMap["orderID"].ToString();
                        }
                        if (dataMap.ContainsKey("extension"))
                        {
                            payData.extension = dataMap["extension"].ToString();
                        }
                        callback(payData);
                    }
                }
            }
        }


        /// <summary>
        /// Joins name=value pairs with "&amp;", appends the app key directly after
        /// "extension=none", URL-encodes the whole text and returns its MD5. With userID 7 and
        /// productID p1 the text starts "userID=7&amp;productID=p1&amp;".
        /// </summary>
        private string generateSign(string userID, SDKPayParams data, string u8serverAppKey)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("userID=").Append(userID).Append("&")
                .Append("productID=").Append(data.productId).Append("&")
                .Append("productName=").Append(data.productName).Append("&")
                .Append("productDesc=").Append(data.productDesc).Append("&")
                .Append("money=").Append(data.price * 100).Append("&")
                .Append("roleID=").Append(data.roleId).Append("&")
                .Append("roleName=").Append(data.roleName).Append("&")
                .Append("serverID=").Append(data.serverId).Append("&")
                .Append("serverName=").Append(data.serverName).Append("&")
                .Append("extension=").Append("none")
                .Append(u8serverAppKey);

            string stringBeSign = UrlEncodeForJava(sb.ToString());
            string sign = Util.Md5(stringBeSign);
            Debug.Log("The getOrderID sign is " + sign);
            return sign;

        }

        /// <summary>
        /// Encodes one character at a time and uppercases each escaped result, so hex digits in
        /// escapes come out uppercase, e.g. "/" becomes "%2F"; characters that are left unchanged
        /// are appended as they are.
        /// </summary>
        public string UrlEncodeForJava(string temp)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < temp.Length; i++)
            {
                string t = temp[i].ToString();
                string k = WWW.EscapeURL(t);
                if (t == k)
                {
                    builder.Append(t);
                }
                else
                {
                    builder.Append(k.ToUpper());
                }
            }
            return builder.ToString();
        }

    }
}
