/*
 * Bridges the game and native WeChat code on Android and iOS. Share or login requests are packed
 * into a JSON dictionary and pushed to the native side. The private callbacks parse JSON strings
 * and cache the credentials in fields. unityToken or unityRefresh store the token, refresh token
 * and openid, and unityInfo combines those cached values with profile data before forwarding them
 * to WeiXinUtl, so the token callback has to run first for those values to be set. ResultAndType
 * routes login errors and share successes onward.
 */
using System;
using System.Collections.Generic;
using LuaFramework;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Unity调用微信的接口
/// </summary>
public class QPWX : AndroidBehaviour<QPWX>
{    
    /// <summary>
    /// Last serialized request: Editor2Json writes it and SendAndroidMesssage reads it, so calling
    /// SendAndroidMesssage directly resends the last request built, or null before any Editor2Json
    /// call.
    /// </summary>
    string QPJson;    
    /// <summary>
    /// Credentials cached across callbacks stay null until a token or info callback fills them, and
    /// they are passed to WeiXinUtl as they stand.
    /// </summary>
    private string _token;
    private string _refresh_token;
    private string _openid;
    private string _unionid;
    private string _nickname;
    private string _headimgurl;
    /// <summary>
    /// These externs resolve against symbols linked into the iOS player, so SendAndroidMesssage and
    /// WebCallBack call them only after checking for IPhonePlayer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern void Unity2OC(string QPJson);
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern bool CheckWeChatUseable();
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern bool WebCallBackTest();

    /// <summary>
    /// Public default values for the share fields, editable per instance.
    /// </summary>
    public string Type = "friend";
    public string Way = "Picture";
    public string Url="Url";
    public string Title="Title";
    public string Text="Text";
    public string Path="Path";
    public string ReToken="ReToken";

    void Start()
    {

    }
    
    /// <summary>
    /// 将Editor返回的信息封装成json格式
    /// </summary>
    /// <param name="Type"></param>
    /// <param name="Way"></param>
    /// <param name="Url"></param>
    /// <param name="Title"></param>
    /// <param name="Text"></param>
    /// <param name="Path"></param>
    /// <param name="ReToken"></param>
    public void Editor2Json(string Type,string Way,string Url,string Title,string Text,string Path,string ReToken)
    {
        // Each of the seven keys is always present, with the value the caller passed (null
        // included), and MiniJSON turns the dictionary into one JSON object string.
        Dictionary<string,object> shareDic=new Dictionary<string, object>();
        shareDic.Add("Type",Type);
        shareDic.Add("Way",Way);
        shareDic.Add("Url",Url);
        shareDic.Add("Title",Title);
        shareDic.Add("Text",Text);
        shareDic.Add("Path",Path);
        shareDic.Add("ReToken",ReToken);
        QPJson=Json.Serialize(shareDic);
        // Sending happens at once, so each Editor2Json call produces exactly one native request.
        SendAndroidMesssage();
    }

    #region 发送信息接口
    /// <summary>
    /// 向安卓发送消息
    /// </summary>
    public void SendAndroidMesssage()
    {
        Util.Log(QPJson);

        Util.Log("微信开始");
        
        // Only Android and iPhone players send anything; in the Editor and on other platforms the
        // JSON is only logged.
        if (Application.platform == RuntimePlatform.Android)
        {
            // The using blocks release the JNI references after the single call to the activity's
            // WeiXin method, which must exist on the Android activity.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                activity.Call("WeiXin", QPJson);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Unity2OC(QPJson);            
        }
    }
    #endregion   

    #region 回调接口

    /// <summary>
    /// 获取refresh_token和token
    /// </summary>
    /// <param name="unityToken"></param>
    private void unityToken(string unityToken)
    {
        Util.Log("打印unityToken");
        // The cast gives null for a non-object payload, and each indexer throws on a missing key;
        // all reads come before the assignments, so a partial payload leaves the cached fields
        // unchanged.
        Dictionary<string, object> unityWeChatToken = Json.Deserialize(unityToken) as Dictionary<string, object>;

        string access_token = unityWeChatToken["access_token"].ToString();
        string expires_in = unityWeChatToken["expires_in"].ToString();
        string refresh_token = unityWeChatToken["refresh_token"].ToString();
        string openid = unityWeChatToken["openid"].ToString();
        string scope = unityWeChatToken["scope"].ToString();
        string unionid = unityWeChatToken["unionid"].ToString();
        Util.Log("refresh_token~~~~~~~~~~~~~~");

        print(unityWeChatToken);

        _token = access_token;
        _refresh_token = refresh_token;
        _openid = openid;
        _unionid = unionid;
    }
    
    /// <summary>
    /// 获取微信的用户基本信息
    /// </summary>
    /// <param name="unityInfo"></param>
    private void unityInfo(string unityInfo)
    {
        Dictionary<string, object> unityWeChatInfo = Json.Deserialize(unityInfo) as Dictionary<string, object>;
        string openid = unityWeChatInfo["openid"].ToString();
        string nickname = unityWeChatInfo["nickname"].ToString();

        string sex = unityWeChatInfo["sex"].ToString();
        string language = unityWeChatInfo["language"].ToString();
        string city = unityWeChatInfo["city"].ToString();
        string province = unityWeChatInfo["province"].ToString();
        string country = unityWeChatInfo["country"].ToString();
        string headimgurl = unityWeChatInfo["headimgurl"].ToString();
        string privilege = unityWeChatInfo["privilege"].ToString();
        string unionid = unityWeChatInfo["unionid"].ToString();
        Util.Log("nickname" + nickname);
        print(unityWeChatInfo);
        _unionid = unionid;
        _openid = openid;
        _nickname = nickname;
        _headimgurl = headimgurl;
        // Sends the token cached by an earlier unityToken or unityRefresh together with the
        // profile just parsed.
        WeiXinUtl.WeiXinInfoCallBack(_token, _refresh_token, _openid, _unionid, _nickname, _headimgurl);

    }

    /// <summary>
    /// 微信刷新token
    /// </summary>
    /// <param name="unityRefresh"></param>
    private void unityRefresh(string unityRefresh)
    {
        // A malformed refresh payload is swallowed, and the cached credentials stay as they were
        // because every read happens before the assignments; unionid is never changed here.
        try
        {

            Dictionary<string, object> unityWeChatRefresh = Json.Deserialize(unityRefresh) as Dictionary<string, object>;
            string access_token = unityWeChatRefresh["access_token"].ToString();
            string expires_in = unityWeChatRefresh["expires_in"].ToString();
            string refresh_token = unityWeChatRefresh["refresh_token"].ToString();
            string openid = unityWeChatRefresh["openid"].ToString();
            string scope = unityWeChatRefresh["scope"].ToString();

            Util.Log("access_token");            

            print(unityWeChatRefresh);
            
            _token = access_token;
            _refresh_token = refresh_token;
            _openid = openid;
        }
        catch
        {            
        }
        
    }
    
    /// <summary>
    /// 返回登录结果
    /// </summary>
    /// <param name="unityResultType"></param>
    private void ResultAndType(string unityResultType)
    {
        Util.Log("打印resultType  " + unityResultType);
        Dictionary<string, object> unityWeChatResult = Json.Deserialize(unityResultType) as Dictionary<string, object>;
        string ShareType = unityWeChatResult["ShareType"].ToString();
        string errCode = unityWeChatResult["errCode"].ToString();
        // errCode is compared as text, so a numeric 0 becomes "0" through ToString. Only three
        // cases act: a failed Login goes to WeiXinProcessErr, and a successful "friends" or
        // "friend" share reports success with code "1" or "2". Everything else, including a
        // successful login, is only logged.
        if ((ShareType == "Login") && (errCode != "0"))
        { 
            WeiXinUtl.WeiXinProcessErr(errCode);                 
        }
        else if (ShareType == "friends" && errCode == "0")
        {
            Util.Log("打印resultType friends ");
            Util.CallMethod("WeiXin", "OnShareCallBack", "Success", "1");
        }
        else if (ShareType == "friend" && errCode == "0")
        {
            Util.Log("打印resultType friend ");
            Util.CallMethod("WeiXin", "OnShareCallBack", "Success", "2");
        }


        Util.Log("errCode" + errCode);
        print(unityWeChatResult);
    }
    #endregion


    #region 插件接口
    /// <summary>
    /// Java class name supplied to the AndroidBehaviour base.
    /// </summary>
    protected override string javaClassName { get { return "com.moon.galmelin.task.QP2UNITY"; } }

    public static void Unity2Java(string method, string message, bool isLong)
    {
        // Plugins below passes "WXCALL", "Login" and false through here to the base instance's
        // CallStatic.
        instance.CallStatic(method, message, isLong);
    }
    public void Plugins()
    {
        print("插件开始调用");
        Unity2Java("WXCALL", "Login", false);
    }
    /// <summary>
    /// 检查微信是否可用
    /// </summary>
    /// <returns></returns>
    public bool CheckWXUseable()
    {
        return CheckWeChatUseable();
    }
    /// <summary>
    /// 记录微信网页调用情况
    /// </summary>
    public void WebCallBack()
    {
        // Only the iOS player binary has this entry point.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            WebCallBackTest();
        }
    }

    
    #endregion
}
