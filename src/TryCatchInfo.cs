/*
 * Holds a wrapped method's class, name and static flag; Self reads Lua argument 1 as the instance,
 * or gives null when the method is static.
 */
using System;
using UnityEngine;
using LuaInterface;

public class TryCatchInfo
{
    public Type type;
    public string name;
    public bool isStatic;

    public TryCatchInfo()
    {
    }

    /// <summary>
    /// 获取实列化
    /// </summary>
    public object Self
    {
        get { return isStatic ? null : ToLua.ToObject(TryCatch.L, 1); }
    }
}
