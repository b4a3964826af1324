using UnityEngine;
using LuaInterface;

namespace LuaFramework
{
    public class LuaLoader : LuaFileUtils
    {
        public static LuaLoader inst = new LuaLoader();

        private LuaLoader()
        {
            Instance = this;
            beZip = true;
        }
    }
}
