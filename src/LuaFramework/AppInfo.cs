namespace LuaFramework
{
    public static class AppInfo
    {
        /// <summary>
        /// The game module being played or downloaded.
        /// </summary>
        public static string moduleName = "";
    }
}
