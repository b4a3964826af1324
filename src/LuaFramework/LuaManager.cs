using LuaInterface;

namespace LuaFramework
{
    /// <summary>
    /// Owns the Lua state: registers the C# types Lua uses, runs Main.lua and calls into it.
    /// </summary>
    public class LuaManager
    {
        public static LuaManager inst = new LuaManager();
        public LuaState lua;

        public void Start()
        {
            LuaLoader.inst.beZip = AppConst.LuaBundleMode;
            lua = new LuaState();
            DelegateFactory.Register();
            U8SDK_SDKLoginResultWrap.Register(lua);
            lua.DoFile("Main.lua");
            CallFunction("Main");
        }

        /// <summary>
        /// Calls a Lua function by its dotted name; null when Lua isn't running or has no such function.
        /// </summary>
        public object[] CallFunction(string funcName, params object[] args)
        {
            LuaFunction func = lua == null ? null : lua.GetFunction(funcName);
            if (func == null) return null;
            try
            {
                return func.Call(args);
            }
            finally
            {
                func.Dispose();
            }
        }

        public void Close()
        {
            if (lua == null) return;
            lua.Dispose();
            lua = null;
        }
    }
}
