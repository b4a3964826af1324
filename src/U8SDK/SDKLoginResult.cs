namespace U8SDK
{
    /// <summary>
    /// The account a login gave (U8 server's user data).
    /// </summary>
    public class SDKLoginResult
    {
        public bool isSwitchAccount;
        public string userID;
        public string sdkUserID;
        public string username;
        public string sdkUsername;
        public string token;
        public string sdkUserSex;
        public string sdkUserLogo;
    }
}
