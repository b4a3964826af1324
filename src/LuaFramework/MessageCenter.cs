namespace LuaFramework
{
    /// <summary>
    /// Posts a named message (download progress, closing the progress bar): it is logged.
    /// </summary>
    public static class MessageCenter
    {
        public static void Post(string name, object body)
        {
            Util.Log(name + ": " + body);
        }
    }
}
