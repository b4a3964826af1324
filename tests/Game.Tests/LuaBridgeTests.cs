/*
 * Tests the bridge between C# and the Lua runtime that StartLua loads from the packaged lua
 * bundle. It covers calling Lua functions from C#, wrapping Lua functions as C# delegates, using
 * SDKLoginResult from Lua, and registering C# functions through TryCatch. The constructor starts
 * Lua for each test, so globals set with DoString last for only one test. Eval is the common way
 * to read values back: it wraps a body in a global Lua function, calls it, and returns Lua's
 * results as C# objects, with Lua numbers arriving as double.
 */
using System;
using System.Linq;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class LuaBridgeTests : GameTest
{
    public LuaBridgeTests()
    {
        StartLua();
    }

    LuaState Lua { get { return LuaManager.inst.lua; } }

    object[] Eval(string body)
    {
        // Each call redefines the global Eval, replacing the previous body, and the body must use
        // return for any value to come back.
        Lua.DoString("function Eval() " + body + " end");
        return LuaManager.inst.CallFunction("Eval");
    }

    [Fact]
    public void CallMethodPassesStringsNumbersBooleansAndObjectsInOrder()
    {
        // The expected log lists every argument in call order: the float prints as 2.5, the bool
        // as true, and the GameObject through its name and type.
        Util.CallMethod("Game", "OnWeiXinProcessErr", "a", 1, 2.5f, true, new GameObject("Player"));
        Assert.True(Logged("Game.OnWeiXinProcessErr(a, 1, 2.5, true, Player (UnityEngine.GameObject))"));
        // Calling a Lua function that does not exist yields null instead of throwing.
        Assert.Null(Util.CallMethod("Game", "NoSuchFunction"));
    }

    /// <summary>
    /// Builds one argument for a delegate parameter type: fixed values for the listed types, a
    /// component on a new GameObject for Component types, and otherwise the parameterless
    /// constructor, so any other type must have one.
    /// </summary>
    static object Sample(Type t)
    {
        if (t == typeof(string)) return "text";
        if (t == typeof(bool)) return true;
        if (t == typeof(int)) return 7;
        if (t == typeof(char)) return 'A';
        if (t == typeof(LogType)) return LogType.Warning;
        if (t == typeof(float[])) return new float[1];
        if (t == typeof(object[])) return new object[] { "x", 3 };
        if (typeof(Component).IsAssignableFrom(t)) return new GameObject("Go", t).GetComponent(t);
        return Activator.CreateInstance(t);
    }

    /// <summary>
    /// Renders a sample the way Record's tostring shows it once it arrives in Lua. A char or
    /// LogType becomes its integer code, so 'A' becomes 65. An object[] is flattened into the comma
    /// list, so { "x", 3 } becomes x,3.
    /// </summary>
    static string AsLua(object arg)
    {
        switch (arg)
        {
            case bool b: return b ? "true" : "false";
            case char c: return ((int)c).ToString();
            case LogType l: return ((int)l).ToString();
            case object[] list: return string.Join(",", list.Select(AsLua));
            default: return arg.ToString();
        }
    }

    [Fact]
    public void EveryRegisteredDelegateCallsTheLuaFunctionWithItsArgumentsInOrder()
    {
        // Record joins every argument into the global got and returns 66. table.pack keeps the
        // count n, so nil arguments still take a place.
        Lua.DoString("function Record(...) local t = table.pack(...) for i = 1, t.n do t[i] = tostring(t[i]) end got = table.concat(t, ',') return 66 end");
        var record = Lua.GetFunction("Record");
        Type[] types =
        {
            typeof(Application.LogCallback), typeof(Application.AdvertisingIdentifierCallback), typeof(RectTransform.ReapplyDrivenProperties),
            typeof(Camera.CameraCallback), typeof(AudioClip.PCMReaderCallback), typeof(AudioClip.PCMSetPositionCallback), typeof(UnityAction),
            typeof(InputField.OnValidateInput), typeof(CSFunction), typeof(U8SDK.SDKAuthSucHandler), typeof(U8SDK.SDKLoginHandler),
            typeof(U8SDK.SDKLogoutHandler), typeof(U8SDK.SDKSwitchLoginHandler), typeof(Action<U8SDK.SDKPayParams>)
        };
        foreach (Type type in types)
        {
            Lua.DoString("got = nil");
            // The delegate's Invoke parameters give its signature, so each delegate gets one
            // sample per parameter.
            object[] args = type.GetMethod("Invoke").GetParameters().Select(p => Sample(p.ParameterType)).ToArray();
            object result = DelegateFactory.CreateDelegate(type, record).DynamicInvoke(args);
            // An object[] sample is expected as its separate items, so the assertion requires the
            // array to reach Lua as several values rather than one.
            Assert.Equal(string.Join(",", args.Select(AsLua)), Eval("return got")[0]);
            // Only OnValidateInput's result is checked: Record's 66 comes back as the char with
            // code 66, which is 'B'.
            if (type == typeof(InputField.OnValidateInput)) Assert.Equal('B', result);
        }
    }

    [Fact]
    public void DelegateFactoryErrorPaths()
    {
        // A delegate created without a Lua function still runs and returns the default char '\0'.
        var empty = (InputField.OnValidateInput)DelegateFactory.CreateDelegate(typeof(InputField.OnValidateInput));
        Assert.Equal('\0', empty("abc", 1, 'x'));
        // A delegate type with no registration throws, and the message names the type.
        var e = Assert.Throws<LuaException>(() => DelegateFactory.CreateDelegate(typeof(Action<int>)));
        Assert.Equal("Delegate System.Action<System.Int32> not register", e.Message);

        Lua.DoString("calls = 0 function Count() calls = calls + 1 end");
        int csharpCalls = 0;
        var handler = (UnityAction)DelegateFactory.CreateDelegate(typeof(UnityAction), Lua.GetFunction("Count"));
        handler();
        handler += () => csharpCalls++;
        // The first entry in the invocation list is the Lua-backed one; its LuaDelegate target
        // holds the function that RemoveDelegate matches.
        var luaFunction = ((LuaDelegate)handler.GetInvocationList()[0].Target).func;
        handler = (UnityAction)DelegateFactory.RemoveDelegate(handler, luaFunction);
        // After the removal only the C# lambda runs. csharpCalls becomes 1, and Lua's calls stays
        // at the 1 from the first handler() call.
        handler();
        Assert.Equal(1, csharpCalls);
        Assert.Equal(1.0, Eval("return calls")[0]);
    }

    [Fact]
    public void SDKLoginResultInLua()
    {
        // Sets every field from Lua, then checks that New with an argument fails under pcall. It
        // also checks that assigning a table to a string field fails without changing userID.
        object[] r = Eval(@"
            local r = SDKLoginResult.New()
            r.isSwitchAccount = true r.userID = 'u' r.sdkUserID = 's' r.username = 'n' r.sdkUsername = 'sn'
            r.token = 't' r.sdkUserLogo = 'l' r.sdkUserSex = 'f'
            local fields = tostring(r.isSwitchAccount) .. r.userID .. r.sdkUserID .. r.username .. r.sdkUsername .. r.token .. r.sdkUserLogo .. r.sdkUserSex
            local _, newError = pcall(SDKLoginResult.New, 1)
            local _, setError = pcall(function() r.userID = {} end)
            return fields, tostring(r), newError, setError, r.userID");
        Assert.Equal("trueusnsntlf", r[0]);
        Assert.Equal("U8SDK.SDKLoginResult", r[1]);
        Assert.EndsWith("invalid arguments to ctor method: U8SDK.SDKLoginResult.New", (string)r[2]);
        Assert.EndsWith("bad argument #2 (string expected, got table)", (string)r[3]);
        Assert.Equal("u", r[4]);

        Lua.DoString("function ReadUser(r) return r.userID, r.sdkUserLogo end");
        // A field left unset on the C# side reads as nil in Lua and comes back as null.
        var read = Lua.GetFunction("ReadUser").Call(new U8SDK.SDKLoginResult { userID = "42" });
        Assert.Equal(new object[] { "42", null }, read);
    }

    [Fact]
    public void TryCatchRunsTheFunctionAndLogsWhatItThrows()
    {
        // classType and the registered name Shout are what appear in the expected error text,
        // "(LuaBridgeTests.Shout)".
        TryCatch.classType = typeof(LuaBridgeTests);
        var shout = new TryCatch(info =>
        {
            // The body reads its argument from TryCatch.L and reports the number of values it
            // pushed through TryCatch.ret.
            string text = LuaDLL.lua_tostring(TryCatch.L, 1);
            if (text == "boom") throw new InvalidOperationException("it broke");
            LuaDLL.lua_pushstring(TryCatch.L, text + "!");
            TryCatch.ret = 1;
        }, "Shout", true);
        Lua.BeginClass(typeof(LuaBridgeTests), typeof(object), null);
        Lua.RegFunction("Shout", shout.luaCsFunc);
        Lua.EndClass();
        // The middle call throws. select('#') giving 0 shows it returns no values, and Lua goes on
        // to the third call instead of raising an error.
        object[] r = Eval("return LuaBridgeTests.Shout('hi'), select('#', LuaBridgeTests.Shout('boom')), LuaBridgeTests.Shout('again')");
        Assert.Equal(new object[] { "hi!", 0.0, "again!" }, r);
        Assert.True(Logged("bad argument #1 (it broke)(LuaBridgeTests.Shout)"));
    }
}
