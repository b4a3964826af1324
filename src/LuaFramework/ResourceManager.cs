using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// The loaded asset bundles, by file name (name + AppConst.ExtName).
    /// </summary>
    public static class ResourceManager
    {
        static Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
        static Dictionary<string, bool> unloadAll = new Dictionary<string, bool>();

        /// <summary>
        /// unloadAllLoadedObjects: whether the assets loaded from it go with the bundle when it is unloaded.
        /// </summary>
        public static void AddBundle(string name, AssetBundle bundle, bool unloadAllLoadedObjects)
        {
            bundles[name] = bundle;
            unloadAll[name] = unloadAllLoadedObjects;
        }

        public static void UnloadBundle(string name)
        {
            AssetBundle bundle;
            if (!bundles.TryGetValue(name, out bundle)) return;
            bundle.Unload(unloadAll[name]);
            bundles.Remove(name);
        }

        public static T LoadAsset<T>(string abName, string assetName) where T : Object
        {
            AssetBundle bundle;
            if (!bundles.TryGetValue(abName + AppConst.ExtName, out bundle)) return null;
            return bundle.LoadAsset<T>(assetName);
        }
    }
}
