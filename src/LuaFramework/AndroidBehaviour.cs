using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// A script that calls static methods of its own Java class.
    /// </summary>
    public abstract class AndroidBehaviour<T> : MonoBehaviour where T : AndroidBehaviour<T>
    {
        public static T instance;

        protected abstract string javaClassName { get; }

        protected void Awake()
        {
            instance = (T)this;
        }

        public void CallStatic(string method, params object[] args)
        {
            using (var javaClass = new AndroidJavaClass(javaClassName))
            {
                javaClass.CallStatic(method, args);
            }
        }
    }
}
