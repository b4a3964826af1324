using UnityEngine;
using LuaInterface;

namespace LuaFramework
{
    public class LuaLoader : LuaFileUtils
    {
        public static LuaLoader inst = new LuaLoader();

        /// <summary>
        /// Creating the static instance registers it as the LuaFileUtils instance and turns bundle
        /// mode on.
        /// </summary>
        private LuaLoader()
        {
            Instance = this;
            beZip = true;
        }

        /// <summary>
        /// Reads a Lua file from the lua bundle, or from disk when not in bundle mode.
        /// </summary>
        public override byte[] ReadFile(string fileName)
        {
            // Returns null when the bundle has no such asset.
            if (!beZip) return base.ReadFile(fileName);
            TextAsset asset = ResourceManager.LoadAsset<TextAsset>("lua", fileName);
            return asset == null ? null : asset.bytes;
        }
    }
}
