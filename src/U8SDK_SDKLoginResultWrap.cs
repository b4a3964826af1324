/// <summary>
/// Exposes U8SDK.SDKLoginResult to Lua through ToLua: Register declares the class with a New
/// constructor, a __tostring metamethod and eight read-write fields, each bound to its own getter
/// and setter callback. Every callback receives the raw Lua state, reads the target object from
/// stack slot 1 and, for setters, the new value from slot 2. It then returns the number of values
/// it pushed back to Lua. The isSwitchAccount field travels as a Lua boolean and the other seven as
/// strings. Exceptions are caught inside each field accessor and the constructor and handed to
/// ToLua's error reporting, with a nil-index message when slot 1 held no object.
/// </summary>
public class U8SDK_SDKLoginResultWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// Opens the class entry; the functions and variables registered on the following lines
		// attach to this class because they come before EndClass.
		L.BeginClass(typeof(U8SDK.SDKLoginResult), typeof(System.Object), null);
		L.RegFunction("New", new LuaInterface.LuaCSFunction(_CreateU8SDK_SDKLoginResult));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(Lua_ToString));
		// Each RegVar pairs a getter and a setter, so reading isSwitchAccount from Lua runs
		// get_isSwitchAccount and assigning to it runs set_isSwitchAccount; the seven string
		// fields below are wired the same way.
		L.RegVar("isSwitchAccount", new LuaInterface.LuaCSFunction(get_isSwitchAccount), new LuaInterface.LuaCSFunction(set_isSwitchAccount));
		L.RegVar("userID", new LuaInterface.LuaCSFunction(get_userID), new LuaInterface.LuaCSFunction(set_userID));
		L.RegVar("sdkUserID", new LuaInterface.LuaCSFunction(get_sdkUserID), new LuaInterface.LuaCSFunction(set_sdkUserID));
		L.RegVar("username", new LuaInterface.LuaCSFunction(get_username), new LuaInterface.LuaCSFunction(set_username));
		L.RegVar("sdkUsername", new LuaInterface.LuaCSFunction(get_sdkUsername), new LuaInterface.LuaCSFunction(set_sdkUsername));
		L.RegVar("token", new LuaInterface.LuaCSFunction(get_token), new LuaInterface.LuaCSFunction(set_token));
		L.RegVar("sdkUserSex", new LuaInterface.LuaCSFunction(get_sdkUserSex), new LuaInterface.LuaCSFunction(set_sdkUserSex));
		L.RegVar("sdkUserLogo", new LuaInterface.LuaCSFunction(get_sdkUserLogo), new LuaInterface.LuaCSFunction(set_sdkUserLogo));
		L.EndClass();
	}

	/// <summary>
	/// The attribute marks this static method as a native callback of the LuaCSFunction delegate
	/// type so the Lua runtime can invoke it; every accessor below carries the same attribute.
	/// </summary>
	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateU8SDK_SDKLoginResult(System.IntPtr L)
	{
		try
		{
			// The number of values on the Lua stack selects the constructor form: a call with no
			// arguments gives count 0 and builds an object, while a call with one argument gives
			// count 1 and takes the error branch.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				U8SDK.SDKLoginResult obj = new U8SDK.SDKLoginResult();
				// PushObject places the new object on the Lua stack, and returning 1 tells Lua
				// that exactly one result was pushed.
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				// Any nonzero argument count is reported through luaL_throw with a message naming
				// the constructor, and no object is created.
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: U8SDK.SDKLoginResult.New");
			}
		}
		catch (System.Exception e)
		{
			// An exception thrown while constructing or pushing the object is passed to
			// toluaL_exception instead of escaping the callback.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int Lua_ToString(System.IntPtr L)
	{
		// __tostring has no try block; when slot 1 yields no object, nil is pushed instead of
		// calling ToString, so it still returns one value.
		object obj = LuaInterface.ToLua.ToObject(L, 1);

		if (obj != null)
		{
			LuaInterface.LuaDLL.lua_pushstring(L, obj.ToString());
		}
		else
		{
			LuaInterface.LuaDLL.lua_pushnil(L);
		}

		return 1;
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_isSwitchAccount(System.IntPtr L)
	{
		// o is declared outside the try so the catch can tell whether slot 1 yielded an object. If
		// it was nil, the cast on the next lines succeeds with null and reading the field throws,
		// which the catch reports as indexing a nil value; if it was some other type, the cast
		// throws and the exception's own message is used.
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			// The bool field is pushed as a Lua boolean, whereas the string getters below use
			// lua_pushstring.
			bool ret = obj.isSwitchAccount;
			LuaInterface.LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index isSwitchAccount on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_userID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			// The string is pushed unchanged; the remaining string getters follow the same steps,
			// differing only in the field read and the field name inside the nil message.
			string ret = obj.userID;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index userID on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_sdkUserID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string ret = obj.sdkUserID;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUserID on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_username(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string ret = obj.username;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index username on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_sdkUsername(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string ret = obj.sdkUsername;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUsername on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_token(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string ret = obj.token;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index token on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_sdkUserSex(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string ret = obj.sdkUserSex;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUserSex on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_sdkUserLogo(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string ret = obj.sdkUserLogo;
			LuaInterface.LuaDLL.lua_pushstring(L, ret);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUserLogo on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_isSwitchAccount(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			// The value being assigned sits at slot 2, after the object at slot 1, and is read as
			// a Lua boolean.
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 2);
			obj.isSwitchAccount = arg0;
			// Setters return 0 because they push no results back to Lua.
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index isSwitchAccount on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_userID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			// CheckString reads the assigned value from slot 2; the other string setters repeat
			// this shape, changing only the field written and the field name in the error text.
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.userID = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index userID on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_sdkUserID(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.sdkUserID = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUserID on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_username(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.username = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index username on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_sdkUsername(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.sdkUsername = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUsername on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_token(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.token = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index token on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_sdkUserSex(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.sdkUserSex = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUserSex on a nil value" : e.Message);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int set_sdkUserLogo(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			U8SDK.SDKLoginResult obj = (U8SDK.SDKLoginResult)o;
			string arg0 = LuaInterface.ToLua.CheckString(L, 2);
			obj.sdkUserLogo = arg0;
			return 0;
		}
		catch(System.Exception e)
		{
			// As in every field accessor, a nil object yields a message naming the field, here
			// sdkUserLogo, while any other exception, such as a failed cast of a wrongly typed
			// object, reports its own message.
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o == null ? "attempt to index sdkUserLogo on a nil value" : e.Message);
		}
	}
}
