// Stand-in for the Unity engine's Java bridge (UnityEngine.AndroidJavaObject/AndroidJavaClass). The
// Android side is a host program: every call is kept in `calls` with its class, method and
// arguments, and answers with the value the host put in `returns` for that method (an exception
// there is thrown, as a Java exception would be), else the default.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<(string className, string method, object[] args)> calls = new List<(string, string, object[])>();
        public static readonly Dictionary<string, object> returns = new Dictionary<string, object>();
        readonly string className;

        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        T Answer<T>(string method, object[] args)
        {
            calls.Add((className, method, args));
            object value;
            if (!returns.TryGetValue(method, out value)) return default(T);
            if (value is Exception e) throw e;
            return (T)value;
        }

        public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Answer<object>(methodName, args); }

        /// <summary>A static field holds an object of the Java side (the current activity).</summary>
        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject(className + "." + fieldName);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
