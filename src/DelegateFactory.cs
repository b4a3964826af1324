/*
 * Turns Lua functions into typed C# delegates, one factory method per supported delegate type.
 * Register fills a static table that maps each delegate Type to its factory, and the static
 * constructor runs it before any lookup. CreateDelegate finds the factory for a requested type and
 * calls it. A factory returns an empty delegate when it gets no function; otherwise it returns a
 * delegate bound to the Call method of a nested LuaDelegate subclass, which pushes the arguments
 * and runs the Lua function. RemoveDelegate reverses this for one function by searching a
 * multicast delegate's invocation list for the wrapper that holds it.
 */
using System;
using System.Collections.Generic;
using LuaInterface;


public static class DelegateFactory
{
	/// <summary>
	/// Signature every factory below shares: it takes a Lua function, which may be null, and
	/// returns a delegate of the type it is registered under.
	/// </summary>
	delegate Delegate DelegateValue(LuaFunction func);
	/// <summary>
	/// Keyed by the exact delegate Type, filled only by Register; CreateDelegate depends on an
	/// entry being present here.
	/// </summary>
	static Dictionary<Type, DelegateValue> dict = new Dictionary<Type, DelegateValue>();	

	/// <summary>
	/// Running Register here fills the table before CreateDelegate can first read it.
	/// </summary>
	static DelegateFactory()
	{
        Register();
    }

    [NoToLua]
	public static void Register()
	{
		// Clearing first lets Register run again: Dictionary.Add throws ArgumentException on a key
		// that is already present.
		dict.Clear();
		dict.Add(typeof(UnityEngine.Application.LogCallback), new DelegateValue(UnityEngine_Application_LogCallback));
		dict.Add(typeof(UnityEngine.Application.AdvertisingIdentifierCallback), new DelegateValue(UnityEngine_Application_AdvertisingIdentifierCallback));
		dict.Add(typeof(UnityEngine.RectTransform.ReapplyDrivenProperties), new DelegateValue(UnityEngine_RectTransform_ReapplyDrivenProperties));
		dict.Add(typeof(UnityEngine.Camera.CameraCallback), new DelegateValue(UnityEngine_Camera_CameraCallback));
		dict.Add(typeof(UnityEngine.AudioClip.PCMReaderCallback), new DelegateValue(UnityEngine_AudioClip_PCMReaderCallback));
		dict.Add(typeof(UnityEngine.AudioClip.PCMSetPositionCallback), new DelegateValue(UnityEngine_AudioClip_PCMSetPositionCallback));
		dict.Add(typeof(UnityEngine.Events.UnityAction), new DelegateValue(UnityEngine_Events_UnityAction));
		dict.Add(typeof(UnityEngine.UI.InputField.OnValidateInput), new DelegateValue(UnityEngine_UI_InputField_OnValidateInput));
		// Here CSFunction in the constructor call names the factory method further down, while
		// typeof(CSFunction) names the delegate type.
		dict.Add(typeof(CSFunction), new DelegateValue(CSFunction));
		dict.Add(typeof(U8SDK.SDKAuthSucHandler), new DelegateValue(U8SDK_SDKAuthSucHandler));
		dict.Add(typeof(U8SDK.SDKLoginHandler), new DelegateValue(U8SDK_SDKLoginHandler));
		dict.Add(typeof(U8SDK.SDKLogoutHandler), new DelegateValue(U8SDK_SDKLogoutHandler));
		dict.Add(typeof(U8SDK.SDKSwitchLoginHandler), new DelegateValue(U8SDK_SDKSwitchLoginHandler));
		// The key is the closed generic type, so only Action of exactly this parameter type
		// matches.
		dict.Add(typeof(Action<U8SDK.SDKPayParams>), new DelegateValue(System_Action_U8SDK_SDKPayParams));
	}

    [NoToLua]
	public static Delegate CreateDelegate(Type t, LuaFunction func = null)
	{
		DelegateValue dv = null;

		// Lookup is by exact Type with no fallback to base or related delegate types, so any type
		// not added in Register throws here.
		if (!dict.TryGetValue(t, out dv))
		{
			throw new LuaException(string.Format("Delegate {0} not register", LuaMisc.GetTypeName(t)));
		}

		// A null func is passed through; each factory then returns an empty delegate of the right
		// type.
		return dv(func);
	}

	[NoToLua]
	public static Delegate RemoveDelegate(Delegate obj, LuaFunction func)
	{
		LuaState state = func.GetLuaState();
		// Splits a multicast delegate into its single entries, so each entry's target can be
		// checked separately.
		Delegate[] ds = obj.GetInvocationList();

		for (int i = 0; i < ds.Length; i++)
		{
			// Entries whose target is not a LuaDelegate, such as plain C# handlers or the empty
			// delegates, give null here and are skipped.
			LuaDelegate ld = ds[i].Target as LuaDelegate;

			// Only the first entry holding this function is removed; if the same function was
			// added twice, a second call is needed to remove the other one.
			if (ld != null && ld.func == func)
			{
				obj = Delegate.Remove(obj, ds[i]);
				// The function reference is handed to the Lua state to dispose later instead of
				// right away.
				state.DelayDispose(ld.func);
				break;
			}
		}

		// If nothing matched, the original delegate comes back unchanged; if the removed entry was
		// the only one, Delegate.Remove returns null.
		return obj;
	}
	
	/// <summary>
	/// Each nested class keeps the Lua function through its LuaDelegate base; its Call method has
	/// the same parameters as the delegate it serves, so it can be bound to that delegate directly.
	/// </summary>
	class UnityEngine_Application_LogCallback_Event : LuaDelegate
	{
		public UnityEngine_Application_LogCallback_Event(LuaFunction func) : base(func) { }

		public void Call(System.String param0,System.String param1,UnityEngine.LogType param2)
		{
			// Arguments are pushed between BeginPCall and PCall in parameter order, so Lua
			// receives them as its first, second and third arguments; EndPCall then closes the
			// call.
			func.BeginPCall();
			func.Push(param0);
			func.Push(param1);
			func.Push(param2);
			func.PCall();
			func.EndPCall();

		}
	}

	class UnityEngine_Application_AdvertisingIdentifierCallback_Event : LuaDelegate
	{
		public UnityEngine_Application_AdvertisingIdentifierCallback_Event(LuaFunction func) : base(func) { }

		public void Call(System.String param0,System.Boolean param1,System.String param2)
		{
			func.BeginPCall();
			func.Push(param0);
			func.Push(param1);
			func.Push(param2);
			func.PCall();
			func.EndPCall();

		}
	}

	class UnityEngine_RectTransform_ReapplyDrivenProperties_Event : LuaDelegate
	{
		public UnityEngine_RectTransform_ReapplyDrivenProperties_Event(LuaFunction func) : base(func) { }

		public void Call(UnityEngine.RectTransform param0)
		{
			func.BeginPCall();
			func.Push(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class UnityEngine_Camera_CameraCallback_Event : LuaDelegate
	{
		public UnityEngine_Camera_CameraCallback_Event(LuaFunction func) : base(func) { }

		public void Call(UnityEngine.Camera param0)
		{
			func.BeginPCall();
			func.Push(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class UnityEngine_AudioClip_PCMReaderCallback_Event : LuaDelegate
	{
		public UnityEngine_AudioClip_PCMReaderCallback_Event(LuaFunction func) : base(func) { }

		public void Call(System.Single[] param0)
		{
			func.BeginPCall();
			func.Push(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class UnityEngine_AudioClip_PCMSetPositionCallback_Event : LuaDelegate
	{
		public UnityEngine_AudioClip_PCMSetPositionCallback_Event(LuaFunction func) : base(func) { }

		public void Call(System.Int32 param0)
		{
			func.BeginPCall();
			func.Push(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class UnityEngine_Events_UnityAction_Event : LuaDelegate
	{
		public UnityEngine_Events_UnityAction_Event(LuaFunction func) : base(func) { }

		public void Call()
		{
			// With no arguments to push, the single func.Call() step replaces the
			// Begin/Push/PCall/End sequence.
			func.Call();

		}
	}

	class UnityEngine_UI_InputField_OnValidateInput_Event : LuaDelegate
	{
		public UnityEngine_UI_InputField_OnValidateInput_Event(LuaFunction func) : base(func) { }

		public System.Char Call(System.String param0,System.Int32 param1,System.Char param2)
		{
			func.BeginPCall();
			func.Push(param0);
			func.Push(param1);
			func.Push(param2);
			func.PCall();
			// The result is read after PCall and before EndPCall. It is taken as a number and cast
			// to char, so the Lua function must return a character code: 65, for example, becomes
			// 'A'.
			Char ret = (char)func.CheckNumber();
			func.EndPCall();
			return ret;
		}
	}

	class CSFunction_Event : LuaDelegate
	{
		public CSFunction_Event(LuaFunction func) : base(func) { }

		/// <summary>
		/// Each element of the params array is pushed in order; an empty array calls the Lua
		/// function with no arguments.
		/// </summary>
		public void Call(params System.Object[] param0)
		{
			func.BeginPCall();
			
			for(int i = 0; i < param0.Length; i++)
			{
				func.Push(param0[i]);
			}
			
			func.PCall();
			func.EndPCall();

		}
	}

	class U8SDK_SDKAuthSucHandler_Event : LuaDelegate
	{
		public U8SDK_SDKAuthSucHandler_Event(LuaFunction func) : base(func) { }

		public void Call(U8SDK.SDKLoginResult param0)
		{
			func.BeginPCall();
			// These result and parameter objects go through PushObject, not the typed Push
			// overloads used for strings and numbers.
			func.PushObject(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class U8SDK_SDKLoginHandler_Event : LuaDelegate
	{
		public U8SDK_SDKLoginHandler_Event(LuaFunction func) : base(func) { }

		public void Call(System.String param0)
		{
			func.BeginPCall();
			func.Push(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class U8SDK_SDKLogoutHandler_Event : LuaDelegate
	{
		public U8SDK_SDKLogoutHandler_Event(LuaFunction func) : base(func) { }

		public void Call()
		{
			func.Call();

		}
	}

	class U8SDK_SDKSwitchLoginHandler_Event : LuaDelegate
	{
		public U8SDK_SDKSwitchLoginHandler_Event(LuaFunction func) : base(func) { }

		public void Call(U8SDK.SDKLoginResult param0)
		{
			func.BeginPCall();
			func.PushObject(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	class System_Action_U8SDK_SDKPayParams_Event : LuaDelegate
	{
		public System_Action_U8SDK_SDKPayParams_Event(LuaFunction func) : base(func) { }

		public void Call(U8SDK.SDKPayParams param0)
		{
			func.BeginPCall();
			func.PushObject(param0);
			func.PCall();
			func.EndPCall();

		}
	}

	/// <summary>
	/// Each factory follows the same two branches: an empty delegate when func is null, otherwise a
	/// delegate bound to a new wrapper's Call.
	/// </summary>
	public static Delegate UnityEngine_Application_LogCallback(LuaFunction func)
	{
		if(func == null)
		{
			// A callable empty handler is returned instead of null, so a caller can invoke or
			// combine it without a null check.
			UnityEngine.Application.LogCallback ua = delegate(System.String a,System.String b,UnityEngine.LogType c)
			{
			};

			
			return ua;
		}

		// Each call creates a new wrapper instance; that instance becomes the delegate's Target,
		// which is what RemoveDelegate inspects.
		UnityEngine.Application.LogCallback ua1 = new UnityEngine.Application.LogCallback(new UnityEngine_Application_LogCallback_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_Application_AdvertisingIdentifierCallback(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.Application.AdvertisingIdentifierCallback ua = delegate(System.String a,System.Boolean b,System.String c)
			{
			};

			
			return ua;
		}

		UnityEngine.Application.AdvertisingIdentifierCallback ua1 = new UnityEngine.Application.AdvertisingIdentifierCallback(new UnityEngine_Application_AdvertisingIdentifierCallback_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_RectTransform_ReapplyDrivenProperties(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.RectTransform.ReapplyDrivenProperties ua = delegate(UnityEngine.RectTransform a)
			{
			};

			
			return ua;
		}

		UnityEngine.RectTransform.ReapplyDrivenProperties ua1 = new UnityEngine.RectTransform.ReapplyDrivenProperties(new UnityEngine_RectTransform_ReapplyDrivenProperties_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_Camera_CameraCallback(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.Camera.CameraCallback ua = delegate(UnityEngine.Camera a)
			{
			};

			
			return ua;
		}

		UnityEngine.Camera.CameraCallback ua1 = new UnityEngine.Camera.CameraCallback(new UnityEngine_Camera_CameraCallback_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_AudioClip_PCMReaderCallback(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.AudioClip.PCMReaderCallback ua = delegate(System.Single[] a)
			{
			};

			
			return ua;
		}

		UnityEngine.AudioClip.PCMReaderCallback ua1 = new UnityEngine.AudioClip.PCMReaderCallback(new UnityEngine_AudioClip_PCMReaderCallback_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_AudioClip_PCMSetPositionCallback(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.AudioClip.PCMSetPositionCallback ua = delegate(System.Int32 a)
			{
			};

			
			return ua;
		}

		UnityEngine.AudioClip.PCMSetPositionCallback ua1 = new UnityEngine.AudioClip.PCMSetPositionCallback(new UnityEngine_AudioClip_PCMSetPositionCallback_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_Events_UnityAction(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.Events.UnityAction ua = delegate()
			{
			};

			
			return ua;
		}

		UnityEngine.Events.UnityAction ua1 = new UnityEngine.Events.UnityAction(new UnityEngine_Events_UnityAction_Event(func).Call);
		return ua1;
	}

	public static Delegate UnityEngine_UI_InputField_OnValidateInput(LuaFunction func)
	{
		if(func == null)
		{
			UnityEngine.UI.InputField.OnValidateInput ua = delegate(System.String a,System.Int32 b,System.Char c)
			{
				// The empty validator must return a char, so it returns '\0' rather than the typed
				// character c.
				return '\0';
			};

			
			return ua;
		}

		// The non-void return of the wrapper's Call is what lets this delegate pass the Lua result
		// back to its caller.
		UnityEngine.UI.InputField.OnValidateInput ua1 = new UnityEngine.UI.InputField.OnValidateInput(new UnityEngine_UI_InputField_OnValidateInput_Event(func).Call);
		return ua1;
	}

	public static Delegate CSFunction(LuaFunction func)
	{
		if(func == null)
		{
			CSFunction ua = delegate(System.Object[] a)
			{
			};

			
			return ua;
		}

		// The bound Call takes a params array, so it matches a delegate that receives an object
		// array.
		CSFunction ua1 = new CSFunction(new CSFunction_Event(func).Call);
		return ua1;
	}

	public static Delegate U8SDK_SDKAuthSucHandler(LuaFunction func)
	{
		if(func == null)
		{
			U8SDK.SDKAuthSucHandler ua = delegate(U8SDK.SDKLoginResult a)
			{
			};

			
			return ua;
		}

		U8SDK.SDKAuthSucHandler ua1 = new U8SDK.SDKAuthSucHandler(new U8SDK_SDKAuthSucHandler_Event(func).Call);
		return ua1;
	}

	public static Delegate U8SDK_SDKLoginHandler(LuaFunction func)
	{
		if(func == null)
		{
			U8SDK.SDKLoginHandler ua = delegate(System.String a)
			{
			};

			
			return ua;
		}

		U8SDK.SDKLoginHandler ua1 = new U8SDK.SDKLoginHandler(new U8SDK_SDKLoginHandler_Event(func).Call);
		return ua1;
	}

	public static Delegate U8SDK_SDKLogoutHandler(LuaFunction func)
	{
		if(func == null)
		{
			U8SDK.SDKLogoutHandler ua = delegate()
			{
			};

			
			return ua;
		}

		U8SDK.SDKLogoutHandler ua1 = new U8SDK.SDKLogoutHandler(new U8SDK_SDKLogoutHandler_Event(func).Call);
		return ua1;
	}

	public static Delegate U8SDK_SDKSwitchLoginHandler(LuaFunction func)
	{
		if(func == null)
		{
			U8SDK.SDKSwitchLoginHandler ua = delegate(U8SDK.SDKLoginResult a)
			{
			};

			
			return ua;
		}

		U8SDK.SDKSwitchLoginHandler ua1 = new U8SDK.SDKSwitchLoginHandler(new U8SDK_SDKSwitchLoginHandler_Event(func).Call);
		return ua1;
	}

	/// <summary>
	/// Registered under the closed type Action&lt;U8SDK.SDKPayParams&gt;; the wrapper passes the
	/// parameters object to Lua with PushObject.
	/// </summary>
	public static Delegate System_Action_U8SDK_SDKPayParams(LuaFunction func)
	{
		if(func == null)
		{
			Action<U8SDK.SDKPayParams> ua = delegate(U8SDK.SDKPayParams a)
			{
			};

			
			return ua;
		}

		Action<U8SDK.SDKPayParams> ua1 = new Action<U8SDK.SDKPayParams>(new System_Action_U8SDK_SDKPayParams_Event(func).Call);
		return ua1;
	}

}
