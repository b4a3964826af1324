namespace U8SDK
{
    /// <summary>
    /// Where the channel SDK's events arrive; SDKWrapper.Init sets the handlers.
    /// </summary>
    public class SDKCallback
    {
        static SDKCallback _instance;

        public static SDKCallback Instance
        {
            get { return _instance ?? (_instance = new SDKCallback()); }
        }

        public SDKAuthSucHandler OnAuthSuccess;
        public SDKLoginHandler OnSDKLogin;
        public SDKLogoutHandler OnLogout;
        public SDKSwitchLoginHandler OnSwitchLogin;
    }
}
