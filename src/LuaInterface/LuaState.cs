using UnityEngine;
#if UNITY_5 || UNITY_2017_1_OR_NEWER
using UnityEngine.SceneManagement;
#endif
using System;
using LuaInterface;

namespace LuaInterface
{
    public enum EventOp
    {
        None,
        Add,
        Sub,
    }

    /// <summary>
    /// lua调用csharp的标志
    /// </summary>
    public delegate int LuaCSFunction(IntPtr luaState);

    public delegate void LuaHook(IntPtr L, ref Lua_Debug ar);

    /// <summary>
    /// Lua 线程的状态
    /// </summary>
    public enum LuaThreadStatus
    {
        LUA_YIELD = 1,
        LUA_ERRRUN = 2,
        LUA_ERRSYNTAX = 3,
        LUA_ERRMEM = 4,
        LUA_ERRERR = 5,
    }

    /// <summary>
    /// tolua 对数据访问时使用到的一些标志
    /// </summary>
    public static class ToLuaFlags
    {
        public const int INDEX_ERROR = 1;
        public const int USE_INT64 = 2;
    };
}
