using UnityEngine;

namespace LuaFramework {
    public class AppConst {
		//远程下载资源文件的url --- IOS
		public static string AssetsUrlIos = "AssetsUrl=http://d.cdn.example/download/update/game/IOS/";

		//远程下载资源文件的url --- Android
		public static string AssetsUrlAndroid = "http://d.cdn.example/download/update/game/Android/";

#if UNITY_EDITOR		
        public const bool DebugMode           = false;          //调试模式-用于内部测试
#else
        public const bool DebugMode           = false;
#endif
        public const bool LuaByteMode         = true;                 //Lua字节码模式
        public const bool LuaBundleMode       = true;                    //Lua代码AssetBundle模式
		public const bool WebMode             = false;

		// 0展示表现方式不变 1开始直接进入表现 2主界面才有表现界面
		public const int splashMode           = 2;
		public const int AssetVersion         = 1;  
		public const int Version              = 2;
        
        //乘机率
        public const float viewScale          = 0.5633803F;

        public const int GameFrameRate        = 60;               //游戏帧频
        
        public static string FrameworkRoot = Application.dataPath + "/_GameCenter/LuaFramework";    //框架根目录
		
		public static string  ClientLuaRoot = Application.dataPath + "/_GameCenter/ClientLua";

		public static string GamePath = Application.dataPath + "/_GameModule/" + AppInfo.moduleName;    //游戏模块目录

		public static string ModuleConfig = "Assets/TGameStreamAssets/" + AppInfo.moduleName;

		public const string VersionUrl        = "http://update1.update.example/update/m/";    //版本更新API

		public const string VersionServer     = "syupdate.update.example";
		public const int VersionServerPort    = 8557;

		public const string ExtName           = ".u3d";             //素材扩展名
        public const string AssetsConfig      = "AssetsList";       //素材配置表
		
		public const string IosAppDownloadUrl = "https://itunes.apple.com/cn/app/app-name/id0000000000?mt=8";   //ios升级url		
    }
}
