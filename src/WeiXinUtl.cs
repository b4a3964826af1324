/*
 * Connects the Lua game to a QPWX component for WeiXin login, link sharing and screenshot sharing,
 * and reports results back to Lua through Util.CallMethod. Start looks up the QPWX object, so
 * every method that uses wechatObj needs Start to have run. WeiXinLogin stores the callback type
 * and reconnect flag in static fields, and the static WeiXinInfoCallBack echoes them to Lua with
 * the result. The refresh token is kept in PlayerPrefs between logins. Screenshot sharing takes
 * two steps: WeiXinShareGameResult records parameters and raises a flag, then Update starts a
 * coroutine that captures the screen and passes the JPG path to QPWX.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tip text shown through ShowTip; this file uses WEIXIN_PROCESS_END and WEIXIN_WAITING.
/// </summary>
class GameTip
{
	public static string	WEIXIN_AUTH_BEGIN		= "开始微信授权";
	public static string 	WEIXIN_AUTH_ALREADY 	= "已经获取微信授权";                     
	public static string 	WEIXIN_AUTH_SUCCESS 	= "微信授权成功";
	public static string 	WEIXIN_AUTH_FAIL 		= "微信授权失败";

	public static string 	WEIXIN_AUTH_INFO 		= "获取微信授权信息";
	public static string 	WEIXIN_USER_SUCCESS 	= "获取用户信息成功";
	public static string 	WEIXIN_USER_FAIL 		= "获取用户信息失败";
	public static string 	WEIXIN_USER_INFO 		= "获取用户信息中";
	
	public static string 	WEIXIN_PROCESS_END 		= "微信流程完毕";
	public static string 	WEIXIN_CLIENT_INVALID 	= "未安装微信";

	public static string 	WEIXIN_WAITING 			= "请稍后...";
}

public class WeiXinUtl : MonoBehaviour 
{	
	private static QPWX wechatObj;
	private static string _token 					= string.Empty;
	private static string _refresh_token 			= string.Empty;
	private static string _openid 					= string.Empty;
	private static string _unionid 					= string.Empty;
	private static string _nickname 				= string.Empty;
	private static string _headimgurl 				= string.Empty;
	private static int _cbType 						= 0;
	private static bool _isReconn					= false;
	
	private static Dictionary<int,int> _MapWeiXinShare = new Dictionary<int, int>();

	/// <summary>
	/// Static state that WeiXinShareGameResult sets and GetCaptureScreen reads in a later frame.
	/// </summary>
	static string sType 		= "friend";
	static int nDbtype			= 1;
	static int picquality		= 32;
	static string picfilepath	= string.Empty;
	static string title			= string.Empty;
	static bool screenshot		= false;
		
	// Use this for initialization
	void Start() 
	{
		// Throws if no GameObject named QPWX exists when this component starts.
		wechatObj = GameObject.Find("QPWX").GetComponent<QPWX>();
	}

	public static void Test()
	{
		UnityEngine.Debug.Log("WeiXinUtl Test !!!!!!!!!!!!!!!!!!!!");
	}

	public static bool CheckWXUseable()
	{
		// On platforms other than iPhone this reports true without asking QPWX.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return wechatObj.CheckWXUseable();
		}
		return true;
	}

	public static void ShowTip(string str, int ntick = 1)
	{
		LuaFramework.Util.CallMethod("ViewManager", "ShowTip", str, ntick);
	}
	/// <summary>
	/// Sends the stored fields rather than arguments, and unlike the static overload it does not
	/// pass the reconnect flag.
	/// </summary>
	public void WeiXinInfoCallBack()
	{
		ShowTip(GameTip.WEIXIN_PROCESS_END, 1);
		LuaFramework.Util.Log("WeiXinUtl WeiXinInfoCallBack");
		LuaFramework.Util.CallMethod("Game","OnWeiXinResponse", _cbType, _token, _refresh_token, _openid, _unionid, _nickname, _headimgurl);
	} 

	public static void WeiXinInfoCallBack(string token, string refresh_token, string openid, string unionid, string nickname, string headimgurl)
	{
		// Saved so the next WeiXinLogin can send it again.
		LuaFramework.Util.SaveToPlayerPrefs("Refresh_Token", refresh_token);
		LuaFramework.Util.Log("WeiXinUtl WeiXinInfoCallBack ");
		LuaFramework.Util.CallMethod("Game","OnWeiXinResponse", _cbType, token, refresh_token, openid, unionid, nickname, headimgurl, _isReconn);
	} 
	
	public static void WeiXinProcessErr(string str)
	{
		LuaFramework.Util.CallMethod("Game","OnWeiXinProcessErr", str);
	} 

	public static void WeiXinLogin(int type, bool isClearn = false, bool isReconn = false)
	{
		_cbType = type;
		_isReconn = isReconn;
		string refresh_token = LuaFramework.Util.GetFromPlayerPrefs("Refresh_Token");
		// isClearn forces a fresh login by sending an empty refresh token.
		if (isClearn) {
			refresh_token = string.Empty;
		}
		wechatObj.Editor2Json("Login", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, refresh_token);
	}

	public static void WeiXinShare(int nType, string title, string text, string imageName, string url,int nDbtype)
	{
		// nType 1 gives "friend"; any other value gives "friends".
		string stype = nType == 1? "friend" : "friends";
		// The chosen image is encoded at picquality and written to a fixed path, and QPWX receives
		// that path.
		string picfilepath = LuaFramework.Util.dataPath + "AppIcon.jpg";
		Texture2D tex2D = LuaFramework.ResourceManager.LoadAsset<Texture2D>("image", imageName);
		byte[] texBytes = tex2D.EncodeToJPG(picquality);
		LuaFramework.Util.WriteBytes(picfilepath, texBytes);
		wechatObj.Editor2Json(stype, "Web", url, title, text, picfilepath, string.Empty);
	}
	
	public static void WeiXinInvite(string title, string text, string url)
	{
		wechatObj.Editor2Json("friend", "Web", url, title, text, string.Empty, string.Empty);
	}

	public static void WeiXinShareGameResult(int type_, string title_, int picquality_, int nDbtype_)
	{
		LuaFramework.Util.Log("WeiXinShareGameResult");
		picfilepath = LuaFramework.Util.dataPath + "Screenshot.jpg";
		title = title_;
		sType = type_ == 1? "friend" : "friends";
		nDbtype = nDbtype_;
		picquality = picquality_;
		screenshot = true;
	}
		
	void Update()  
	{
		if (screenshot) {
			// The flag is cleared before the coroutine starts, so one request produces one
			// capture.
			screenshot = false;
			StartCoroutine(GetCaptureScreen());
		}
	}

	public IEnumerator GetCaptureScreen()
	{
		LuaFramework.Util.Log("GetCaptureScreen");
		// Waiting for the end of the frame lets ReadPixels read the fully rendered frame.
		yield return new WaitForEndOfFrame();
		int width = Screen.width;
		int height = Screen.height;
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0, 0, width, height), 0, 0, true);
		texture.Apply();
		byte[] bytes  = texture.EncodeToJPG(picquality);
		// The texture is destroyed once encoded, because only the JPG bytes are needed.
		Destroy(texture);
		LuaFramework.Util.WriteBytes(picfilepath, bytes);
		LuaFramework.Util.Log("截屏完成："+ picfilepath);
		ShowTip(GameTip.WEIXIN_WAITING, 2);
		wechatObj.Editor2Json(sType, "Picture", string.Empty, title, string.Empty, picfilepath, string.Empty);
	}
}
