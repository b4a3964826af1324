/*
 * Static helpers shared by game scripts: logging through Unity's Debug, calls into Lua through
 * LuaManager.inst, host resolution, path properties built from Application's folders, file writes
 * that create the parent folder first, a lowercase MD5 hex digest and PlayerPrefs string access.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// Logging, calls into Lua, paths and files, and the small helpers the game scripts share.
    /// </summary>
    public static class Util
    {
        public static void Log(string str)
        {
            Debug.Log(str);
        }

        public static void LogError(string str)
        {
            Debug.LogError(str);
        }

        /// <summary>
        /// Calls Lua's module.func with the arguments in order; nothing happens before Lua has started.
        /// </summary>
        public static object[] CallMethod(string module, string func, params object[] args)
        {
            // The joined name is resolved segment by segment in Lua, e.g. ("UpdateManager",
            // "Init") calls UpdateManager.Init; null comes back when Lua is not running or the
            // function is missing.
            return LuaManager.inst.CallFunction(module + "." + func, args);
        }

        /// <summary>
        /// Takes an address as it is, or resolves a host name to its first address.
        /// </summary>
        public static bool ParseIpFromHost(string host, out IPAddress ip)
        {
            if (IPAddress.TryParse(host, out ip)) return true;
            try
            {
                // FirstOrDefault gives null for an empty address list, so the method returns false
                // instead of throwing; the first address may be IPv4 or IPv6, in DNS order.
                ip = Dns.GetHostAddresses(host).FirstOrDefault();
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                // SocketException covers a host that cannot be resolved, ArgumentException
                // (including ArgumentNullException) a null or invalid name; any other exception
                // still propagates.
                ip = null;
            }
            return ip != null;
        }

        /// <summary>
        /// 可写的数据目录（解压和下载的资源）
        /// </summary>
        public static string dataPath
        {
            get { return Application.persistentDataPath + "/"; }
        }

        /// <summary>
        /// 用户文件目录（下载的安装包）
        /// </summary>
        public static string userPath
        {
            get { return dataPath; }
        }

        /// <summary>
        /// 包内StreamingAssets的URL
        /// </summary>
        public static string wwwPath
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return Application.streamingAssetsPath + "/";
                }
                return "file://" + Application.streamingAssetsPath + "/";
            }
        }

        public static bool IsWifi
        {
            // Only local-network reachability counts, so mobile data and no connection both give
            // false.
            get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static bool HasFile(string path)
        {
            return File.Exists(path);
        }

        public static string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }

        public static void WriteFile(string path, string text)
        {
            // Creating the parent folder first lets a write go into a nested path that does not
            // exist yet.
            CreateDirectory(path);
            File.WriteAllText(path, text);
        }

        public static void WriteBytes(string path, byte[] bytes)
        {
            CreateDirectory(path);
            File.WriteAllBytes(path, bytes);
        }

        public static void RemoveFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        public static void RenameFile(string from, string to)
        {
            // A missing source is ignored, and an existing destination is overwritten.
            if (File.Exists(from)) File.Move(from, to, true);
        }

        /// <summary>
        /// Creates the folder that the file goes in.
        /// </summary>
        public static void CreateDirectory(string filePath)
        {
            // GetDirectoryName takes the folder part, e.g. "a/b/c.txt" gives "a/b", and every
            // missing level is created; a bare file name gives an empty folder, which
            // CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        public static string Md5(string source)
        {
            // Convert.ToHexString gives uppercase hex, so ToLower yields 32 lowercase characters
            // for the UTF-8 bytes of the source.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(source))).ToLower();
        }

        public static void SaveToPlayerPrefs(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static string GetFromPlayerPrefs(string key)
        {
            // Unity returns an empty string, not null, for a key that was never saved.
            return PlayerPrefs.GetString(key);
        }
    }
}
