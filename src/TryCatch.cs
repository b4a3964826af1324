/*
 * Wraps a ManualFunction as a LuaCSFunction. The wrapper stores the Lua state in the static L,
 * resets the static ret, runs the function with this instance and returns ret to Lua as its result
 * count. An exception becomes a Lua argument error, logged with the class and method name.
 * classType must be set before construction, because it becomes type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using LuaFramework;

public class TryCatch : TryCatchInfo
{

    public static IntPtr L;
    public static System.Type classType;

    static List<TryCatch> list = new List<TryCatch>();
    public ManualFunction manualFunc = null;
    public LuaCSFunction luaCsFunc = null;
    public LuaCSFunction _luaCsFunc;
    public static int ret = 0;

    public TryCatch(ManualFunction func, string name, bool isStatic = false)
    {
        this.type = classType;
        this.manualFunc = func;
        this.name = name;
        this.isStatic = isStatic;

        _luaCsFunc = delegate (System.IntPtr p)
        {
            try
            {
                L = p;
                ret = 0;
                manualFunc(this);
                return ret;

            }
            catch (Exception e)
            {
                if (LuaDLL.tolua_argerror(L, 1, e.Message) != 0)
                {
                    string err = LuaDLL.lua_tostring(L, -1) + "(" + type.ToString() + "." + this.name + ")";
                    LuaDLL.lua_pop(L, 1);
                    Util.LogError(err);
                }
                return 0;
            }
        };
        this.luaCsFunc = _luaCsFunc;
        list.Add(this);

    }
}
