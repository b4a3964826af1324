/*
 * Delegate types for SDK login, authentication success, user switch and logout callbacks; two of
 * them receive an SDKLoginResult.
 */
namespace U8SDK
{
    /// <summary>
    /// 回调
    /// </summary>
    /// <param name="data">该回调类型</param>
    public delegate void SDKLoginHandler(string data);

    public delegate void SDKAuthSucHandler(SDKLoginResult result);

    public delegate void SDKSwitchLoginHandler(SDKLoginResult result);

    public delegate void SDKLogoutHandler();
}
