/*
 * Implements the SDK interface for iPhone with no behaviour: actions do nothing and queries return
 * 0, empty strings or false.
 */
namespace U8SDK
{
    class SDKInterfaceIOS : SDKInterface
    {
        public SDKInterfaceIOS()
        {
        }

        public void InitSDK()
        {

        }

		public int GetChannelID()
		{
		    // Fixed values mean wrapper callers on iPhone see channel 0 and an empty config and
		    // version.
		    return 0;
		}

		public string GetGlobalConfig()
		{
		    return string.Empty;
		}

        public string getSDKVersionCode()
        {
            return string.Empty;
        }

		public void Login()
		{
		}

		public void LoginCustom(string customData)
		{
		}

		public void SwitchUser()
		{
		}

		public void Logout()
		{
		}

		public void ShowUserCenter()
		{
		}

		public void SubmitGameData(SDKExtraGameData data)
		{
		}

		public void SDKExit()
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

        public void Pay(SDKPayParams data)
		{
		}
    }
}
