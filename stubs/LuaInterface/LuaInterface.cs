// Replacement for tolua's LuaInterface, over KeraLua (the real Lua 5.4 C API). The delegate types
// (LuaCSFunction, LuaHook) come from the game's own src/LuaInterface/LuaState.cs, compiled here.
//
// No Lua error is raised from C# (a longjmp through C# frames hangs the process here): a C#
// function that fails pushes its message and returns LuaDLL.LUA_ERROR_MARK, and the Lua wrapper
// that RegFunction/RegVar put around it raises the error once the C# function has returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using KeraLua;

namespace LuaInterface
{
    /// <summary>
    /// Bridges C# and Lua over KeraLua: LuaState runs chunks with debug.traceback as the error
    /// handler, finds functions by dotted name, and builds class metatables whose getters and
    /// setters tables back field reads and writes. C# objects reach Lua as 4-byte userdata holding
    /// an id into LuaState's objects table, and the shared __gc removes that id. LuaFunction holds
    /// a registry reference and brackets each call with BeginPCall, PCall and EndPCall; EndPCall
    /// restores the stack and releases functions queued by DelayDispose. ToLua and LuaDLL convert
    /// values and report argument errors as messages instead of raising them.
    /// </summary>
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NoToLuaAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    /// <summary>
    /// This stub's Lua_Debug has no fields, unlike tolua's, which mirrors the fields of C's
    /// lua_Debug record.
    /// </summary>
    public struct Lua_Debug
    {
    }

    public static class LuaMisc
    {
        public static string GetTypeName(Type t)
        {
            if (!t.IsGenericType) return t.FullName.Replace('+', '.');
            string name = t.GetGenericTypeDefinition().FullName;
            return name.Substring(0, name.IndexOf('`')) + "<" + string.Join(",", t.GetGenericArguments().Select(GetTypeName)) + ">";
        }
    }

    /// <summary>Reads Lua files for LuaState.DoFile: from disk, or from bundles when beZip (a subclass's work).</summary>
    public class LuaFileUtils
    {
        static LuaFileUtils instance;
        public bool beZip = false;

        public static LuaFileUtils Instance
        {
            get { return instance ?? (instance = new LuaFileUtils()); }
            protected set { instance = value; }
        }

        /// <summary>
        /// Reads only the exact path given, returning null when it is missing; there are no search
        /// paths or added .lua extension as in tolua's LuaFileUtils, and beZip is ignored here.
        /// </summary>
        public virtual byte[] ReadFile(string fileName)
        {
            return System.IO.File.Exists(fileName) ? System.IO.File.ReadAllBytes(fileName) : null;
        }
    }

    public class LuaState : IDisposable
    {
        const string Prelude = @"
local MARK, log, gc, tostr = ...
local function raise(...)
    if ... == MARK then error(select(2, ...), 2) end
    return ...
end
local function wrap(f) return function(...) return raise(f(...)) end end
print = function(...)
    local t = table.pack(...)
    for i = 1, t.n do t[i] = tostring(t[i]) end
    log(table.concat(t, '\t'))
end
local function class()
    local mt, getters, setters = { __gc = gc, __cs = true }, {}, {}
    mt.__index = function(o, k)
        local g = getters[k]
        if g then return g(o) end
        return mt[k]
    end
    mt.__newindex = function(o, k, v)
        local s = setters[k]
        if s then return s(o, v) end
        error('field or property ' .. tostring(k) .. ' does not exist', 2)
    end
    return mt, getters, setters
end
return wrap, class, { __gc = gc, __cs = true, __tostring = wrap(tostr) }";

        static readonly Dictionary<IntPtr, LuaState> states = new Dictionary<IntPtr, LuaState>();
        internal static readonly IntPtr Marker = new IntPtr(0x7E57);
        internal readonly Lua lua;
        readonly List<KeraLua.LuaFunction> keepAlive = new List<KeraLua.LuaFunction>();
        readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        readonly Dictionary<Type, int> classes = new Dictionary<Type, int>();
        internal readonly List<LuaFunction> delayed = new List<LuaFunction>();
        readonly int wrapRef, classRef, objectMetaRef;
        int nextId, classTop;
        Type classType;

        public LuaState()
        {
            lua = new Lua();
            lua.Encoding = Encoding.UTF8;
            states[lua.Handle] = this;
            lua.LoadString(Prelude, "LuaState");
            lua.PushLightUserData(Marker);
            PushCFunction(l => { UnityEngine.Debug.Log(Lua.FromIntPtr(l).ToString(1, false)); return 0; });
            PushCFunction(l => { objects.Remove(Marshal.ReadInt32(Lua.FromIntPtr(l).ToUserData(1))); return 0; });
            PushCFunction(l => { LuaDLL.lua_pushstring(l, ToLua.ToObject(l, 1).ToString()); return 1; });
            if (lua.PCall(4, 3, 0) != LuaStatus.OK) throw new LuaException(lua.ToString(-1, false));
            objectMetaRef = lua.Ref(LuaRegistry.Index);
            classRef = lua.Ref(LuaRegistry.Index);
            wrapRef = lua.Ref(LuaRegistry.Index);
        }

        internal static LuaState Get(IntPtr L)
        {
            return states[Lua.FromIntPtr(L).MainThread.Handle];
        }

        /// <summary>Pushes a C# function as a Lua C function that never lets an exception into Lua.</summary>
        void PushCFunction(LuaCSFunction func)
        {
            KeraLua.LuaFunction trampoline = l =>
            {
                try
                {
                    int n = func(l);
                    if (n != LuaDLL.LUA_ERROR_MARK) return n;
                }
                catch (Exception e)
                {
                    LuaDLL.lua_pushstring(l, e.Message);
                }
                Lua s = Lua.FromIntPtr(l);
                s.PushLightUserData(Marker);
                s.Insert(-2);
                return 2;
            };
            keepAlive.Add(trampoline);
            lua.PushCFunction(trampoline);
        }

        void PushWrapped(LuaCSFunction func)
        {
            lua.RawGetInteger(LuaRegistry.Index, wrapRef);
            PushCFunction(func);
            lua.Call(1, 1);
        }

        void Run(LuaStatus loaded)
        {
            if (loaded != LuaStatus.OK)
            {
                string error = lua.ToString(-1, false);
                lua.Pop(1);
                throw new LuaException(error);
            }
            lua.GetGlobal("debug");
            lua.GetField(-1, "traceback");
            lua.Replace(-2);
            lua.Insert(-2);
            LuaStatus status = lua.PCall(0, 0, -2);
            string message = status == LuaStatus.OK ? null : lua.ToString(-1, false);
            lua.Pop(status == LuaStatus.OK ? 1 : 2);
            if (message != null) throw new LuaException(message);
        }

        public void DoString(string chunk)
        {
            Run(lua.LoadString(chunk, "LuaState.cs"));
        }

        public void DoFile(string fileName)
        {
            byte[] text = LuaFileUtils.Instance.ReadFile(fileName);
            if (text == null) throw new LuaException("cannot open " + fileName);
            Run(lua.LoadBuffer(text, "@" + fileName));
        }

        /// <summary>Finds a global function by a dotted name such as "UpdateManager.ConnectUpdateCallBack".</summary>
        public LuaFunction GetFunction(string name)
        {
            int top = lua.GetTop();
            string[] path = name.Split('.');
            lua.GetGlobal(path[0]);
            for (int i = 1; i < path.Length; i++)
            {
                if (lua.IsTable(-1)) lua.GetField(-1, path[i]);
                else lua.PushNil();
            }
            LuaFunction func = null;
            if (lua.IsFunction(-1))
            {
                lua.PushCopy(-1);
                func = new LuaFunction(lua.Ref(LuaRegistry.Index), this);
            }
            else
            {
                UnityEngine.Debug.LogWarning("Lua function " + name + " not exists");
            }
            lua.SetTop(top);
            return func;
        }

        /// <summary>Starts a class table: its functions, and fields read and written through getters and setters.</summary>
        public void BeginClass(Type t, Type baseType, string name)
        {
            classType = t;
            classTop = lua.GetTop();
            lua.RawGetInteger(LuaRegistry.Index, classRef);
            lua.Call(0, 3);
        }

        public void RegFunction(string name, LuaCSFunction func)
        {
            PushWrapped(func);
            lua.SetField(classTop + 1, name);
        }

        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            PushWrapped(get);
            lua.SetField(classTop + 2, name);
            if (set == null) return;
            PushWrapped(set);
            lua.SetField(classTop + 3, name);
        }

        public void EndClass()
        {
            lua.SetTop(classTop + 1);
            lua.PushCopy(-1);
            lua.SetGlobal(classType.Name);
            classes[classType] = lua.Ref(LuaRegistry.Index);
        }

        internal void PushObject(object obj)
        {
            int id = ++nextId;
            objects[id] = obj;
            Marshal.WriteInt32(lua.NewUserData(4), id);
            Type t = obj.GetType();
            while (t != null && !classes.ContainsKey(t)) t = t.BaseType;
            lua.RawGetInteger(LuaRegistry.Index, t == null ? objectMetaRef : classes[t]);
            lua.SetMetaTable(-2);
        }

        internal object GetObject(IntPtr userdata)
        {
            object obj;
            return objects.TryGetValue(Marshal.ReadInt32(userdata), out obj) ? obj : null;
        }

        /// <summary>The function is released once the call under way (if any) has ended.</summary>
        public void DelayDispose(LuaFunction func)
        {
            delayed.Add(func);
        }

        public void Dispose()
        {
            states.Remove(lua.Handle);
            lua.Close();
        }
    }

    public class LuaFunction : IDisposable
    {
        readonly LuaState state;
        internal int reference;
        int oldTop, result;

        internal LuaFunction(int reference, LuaState state)
        {
            this.reference = reference;
            this.state = state;
        }

        Lua lua { get { return state.lua; } }

        public LuaState GetLuaState()
        {
            return state;
        }

        public object[] Call(params object[] args)
        {
            BeginPCall();
            foreach (object arg in args) Push(arg);
            PCall();
            var results = new List<object>();
            for (int i = result; i <= lua.GetTop(); i++) results.Add(ToLua.ToVarObject(lua.Handle, i));
            EndPCall();
            return results.ToArray();
        }

        public void BeginPCall()
        {
            oldTop = lua.GetTop();
            lua.GetGlobal("debug");
            lua.GetField(-1, "traceback");
            lua.Replace(-2);
            lua.RawGetInteger(LuaRegistry.Index, reference);
        }

        public void Push(object value) { ToLua.Push(lua.Handle, value); }
        public void PushObject(object value) { ToLua.PushObject(lua.Handle, value); }

        public void PCall()
        {
            int handler = oldTop + 1;
            if (lua.PCall(lua.GetTop() - handler - 1, -1, handler) != LuaStatus.OK)
            {
                string message = lua.ToString(-1, false);
                lua.SetTop(oldTop);
                throw new LuaException(message);
            }
            result = handler + 1;
        }

        public double CheckNumber()
        {
            if (!lua.IsNumber(result)) throw new LuaException("bad return value (number expected, got " + lua.TypeName(result) + ")");
            return lua.ToNumber(result++);
        }

        public void EndPCall()
        {
            lua.SetTop(oldTop);
            foreach (var f in state.delayed.ToList()) f.Dispose();
            state.delayed.Clear();
        }

        public void Dispose()
        {
            if (reference != 0) lua.Unref(LuaRegistry.Index, reference);
            reference = 0;
        }
    }

    public class LuaDelegate
    {
        public LuaFunction func;

        public LuaDelegate(LuaFunction func)
        {
            this.func = func;
        }
    }

    public static class ToLua
    {
        public static void Push(IntPtr L, object value)
        {
            Lua lua = Lua.FromIntPtr(L);
            switch (value)
            {
                case null: lua.PushNil(); break;
                case string s: lua.PushString(s); break;
                case bool b: lua.PushBoolean(b); break;
                case char c: lua.PushInteger(c); break;
                case float _:
                case double _: lua.PushNumber(Convert.ToDouble(value)); break;
                case LuaFunction f: lua.RawGetInteger(LuaRegistry.Index, f.reference); break;
                default:
                    if (value is Enum || value.GetType().IsPrimitive) lua.PushInteger(Convert.ToInt64(value));
                    else PushObject(L, value);
                    break;
            }
        }

        /// <summary>A C# object becomes a userdata whose metatable is the class registered for its type.</summary>
        public static void PushObject(IntPtr L, object obj)
        {
            if (obj == null) LuaDLL.lua_pushnil(L);
            else LuaState.Get(L).PushObject(obj);
        }

        public static object ToObject(IntPtr L, int stackPos)
        {
            Lua lua = Lua.FromIntPtr(L);
            if (lua.Type(stackPos) != LuaType.UserData || lua.GetMetaField(stackPos, "__cs") == LuaType.Nil) return null;
            lua.Pop(1);
            return LuaState.Get(L).GetObject(lua.ToUserData(stackPos));
        }

        internal static object ToVarObject(IntPtr L, int stackPos)
        {
            Lua lua = Lua.FromIntPtr(L);
            switch (lua.Type(stackPos))
            {
                case LuaType.Boolean: return lua.ToBoolean(stackPos);
                case LuaType.Number: return lua.ToNumber(stackPos);
                case LuaType.String: return lua.ToString(stackPos, false);
                case LuaType.UserData: return ToObject(L, stackPos);
                case LuaType.Function:
                    lua.PushCopy(stackPos);
                    return new LuaFunction(lua.Ref(LuaRegistry.Index), LuaState.Get(L));
                default: return null;
            }
        }

        public static string CheckString(IntPtr L, int stackPos)
        {
            Lua lua = Lua.FromIntPtr(L);
            if (lua.IsNoneOrNil(stackPos)) return null;
            if (!lua.IsStringOrNumber(stackPos)) throw LuaDLL.ArgError(L, stackPos, "string");
            return lua.ToString(stackPos, false);
        }
    }

    public static class LuaDLL
    {
        /// <summary>Returned by a C# function that failed, with its message on the stack.</summary>
        public const int LUA_ERROR_MARK = -1;

        internal static LuaException ArgError(IntPtr L, int stackPos, string expected)
        {
            return new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", stackPos, expected, Lua.FromIntPtr(L).TypeName(stackPos)));
        }

        public static int lua_gettop(IntPtr L) { return Lua.FromIntPtr(L).GetTop(); }
        public static void lua_pop(IntPtr L, int n) { Lua.FromIntPtr(L).Pop(n); }
        public static void lua_pushnil(IntPtr L) { Lua.FromIntPtr(L).PushNil(); }
        public static void lua_pushboolean(IntPtr L, bool value) { Lua.FromIntPtr(L).PushBoolean(value); }
        public static void lua_pushstring(IntPtr L, string str) { Lua.FromIntPtr(L).PushString(str); }
        public static string lua_tostring(IntPtr L, int index) { return Lua.FromIntPtr(L).ToString(index, false); }

        public static bool luaL_checkboolean(IntPtr L, int stackPos)
        {
            Lua lua = Lua.FromIntPtr(L);
            if (!lua.IsBoolean(stackPos)) throw ArgError(L, stackPos, "boolean");
            return lua.ToBoolean(stackPos);
        }

        public static int luaL_throw(IntPtr L, string message)
        {
            lua_pushstring(L, message);
            return LUA_ERROR_MARK;
        }

        public static int toluaL_exception(IntPtr L, Exception e, string msg = null)
        {
            return luaL_throw(L, msg ?? e.Message);
        }

        /// <summary>Pushes "bad argument #n (msg)" and returns non-zero; the caller decides what to raise.</summary>
        public static int tolua_argerror(IntPtr L, int narg, string msg)
        {
            lua_pushstring(L, string.Format("bad argument #{0} ({1})", narg, msg));
            return 1;
        }
    }
}
