namespace U8SDK
{
    /// <summary>
    /// 功能
    /// </summary>
    interface SDKInterface
    {
        /// <summary>
        /// SDK初始化
        /// </summary>
        void InitSDK();

        /// <summary>
        /// Identifies which distribution channel this build uses.
        /// </summary>
        int GetChannelID();

        string GetGlobalConfig();

        /// <summary>
        /// 登录功能
        /// </summary>
        void Login();

        /// <summary>
        /// 切换用户
        /// </summary>
        void SwitchUser();

        /// <summary>
        /// 注销(个别渠道没有注销功能，会忽略此调用)
        /// </summary>
        void Logout();

        /// <summary>
        /// 用户中心(若渠道没有提供用户中心则忽略此调用)
        /// </summary>
        void ShowUserCenter();

        /// <summary>
        /// 上传游戏数据
        /// </summary>
        /// <param name="data">SDK额外数据类</param>
        void SubmitGameData(SDKExtraGameData data);

        /// <summary>
        /// 退出确认框(若渠道不提供退出接口则直接调用cm退出)
        /// </summary>
        void SDKExit();

        /// <summary>
        /// Check these before offering exit, logout or the user centre, since some channels lack
        /// them.
        /// </summary>
        bool IsSupportExit();

        bool IsSupportLogout();

        bool IsSupportUserCenter();

        bool IsSDKShowSplash();

        string getSDKVersionCode();

        /// <summary>
        /// All payment details travel in one SDKPayParams object.
        /// </summary>
        void Pay(SDKPayParams data);
    }
}
