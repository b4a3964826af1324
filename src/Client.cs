/*
 * Forwards calls from C# to same-named Java methods on the current Android activity through
 * Unity's AndroidJavaObject bridge. Init must run first: it fetches UnityPlayer.currentActivity
 * into the shared static field, and every other method passes its arguments by name and returns
 * the Java result.
 */
using UnityEngine;

public class Client
{
	/// <summary>
	/// Set only by Init; every method below dereferences it, so calling any of them before Init
	/// throws a NullReferenceException.
	/// </summary>
	private static AndroidJavaObject m_JavaActivity;

	public static void Init()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		m_JavaActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
	}


	public static string GetDeviceInfo()
	{
		return m_JavaActivity.Call<string>("GetDeviceInfo");
	}

	public static string GetMACAddress()
	{
		return m_JavaActivity.Call<string>("GetMACAddress");
	}

	/// <summary>
	/// The meaning of the returned int is defined by the Java side; C# only marshals it back.
	/// </summary>
	public static int CheckHasInstallAPK(string strPackageName)
	{
		return m_JavaActivity.Call<int>("CheckHasInstallAPK", strPackageName);
	}

	public static void LauchApp(string packageName, string className)
	{
		m_JavaActivity.Call("LauchApp", packageName, className);
	}
	
	public static void InstallAPK(string filename)
	{
		m_JavaActivity.Call("InstallAPK", filename);
	}

	public static void PhoneCall(string phoneNumber)
	{
		m_JavaActivity.Call("PhoneCall", phoneNumber);
	}
	
	public static void SetAliPayInfo(string sPartner, string sSeller, string sPrivate)
	{
		m_JavaActivity.Call("SetAliPayInfo", sPartner, sSeller, sPrivate);
	}
	
	/// <summary>
	/// Unity's bridge picks the Java overload from the C# argument types, so price reaches Java as
	/// a float.
	/// </summary>
	public static void RequestAlixPay(string id, string subject, string body, float price, string notify_url)
	{
		LuaFramework.Util.Log("RequestAlixPay~!!!!!");
		m_JavaActivity.Call("RequestAlixPay", id, subject, body, price, notify_url);
	}

	public static void RequestUnionPay(string orderid, string TN, string ItemName, float price)
	{
		LuaFramework.Util.Log("RequestUnionPay~!!!!!");
		m_JavaActivity.Call("RequestUnionPay", orderid, TN, ItemName, price);
	}

	/// <summary>
	/// All eight values are forwarded in this order, so the Java method's parameter list must match
	/// it exactly.
	/// </summary>
	public static void RequestWeixinPay(string orderid, string name, float cost, string orderAmount, string mark, string notify_url, string sBusinessID, string sBusinessKey)
	{
		LuaFramework.Util.Log("RequestWeixinPay~!!!!!");
		m_JavaActivity.Call("RequestWeixinPay", orderid, name, cost, orderAmount, mark, notify_url, sBusinessID, sBusinessKey);
	}
	
	public static string GetRoomId()
	{
		LuaFramework.Util.LogError("---------c#----GetRoomId-----");
		return m_JavaActivity.Call<string>("GetRoomId");
	}
}
