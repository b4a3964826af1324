using System;
using System.Collections.Generic;

namespace LuaFramework
{
    /// <summary>
    /// Hands a named message (download progress, closing the progress bar) to whoever listens for it.
    /// </summary>
    public static class MessageCenter
    {
        static Dictionary<string, Action<object>> listeners = new Dictionary<string, Action<object>>();

        public static void AddListener(string name, Action<object> listener)
        {
            Action<object> old;
            listeners.TryGetValue(name, out old);
            listeners[name] = old + listener;
        }

        public static void Post(string name, object body)
        {
            Util.Log(name + ": " + body);
            Action<object> listener;
            if (listeners.TryGetValue(name, out listener)) listener(body);
        }
    }
}
