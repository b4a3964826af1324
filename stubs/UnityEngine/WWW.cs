// Stand-in for the Unity engine (UnityEngine): WWW, WWWForm and asset bundles. http(s) goes through
// HttpClient (so the framework's default proxy setting applies); file:// URLs and plain paths are
// read from disk. An asset bundle here is a zip of named assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<(byte[] bytes, string error)> request;
        AssetBundle bundle;

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            request = Task.Run(() => Fetch(url, form));
        }

        public bool isDone { get { return request.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public byte[] bytes { get { return request.Result.bytes ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public string error { get { return request.Result.error; } }
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && error == null) bundle = AssetBundle.FromBytes(bytes);
                return bundle;
            }
        }

        static async Task<(byte[], string)> Fetch(string url, WWWForm form)
        {
            try
            {
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    string path = url.StartsWith("file://") ? url.Substring(7) : url;
                    return (File.ReadAllBytes(path), null);
                }
                using (var client = new HttpClient())
                using (var response = form == null ? await client.GetAsync(url)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    int status = (int)response.StatusCode;
                    return (body, status >= 400 ? status + " " + response.ReasonPhrase : null);
                }
            }
            catch (Exception e)
            {
                return (null, e.Message);
            }
        }

        public static string EscapeURL(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8);
        }

        /// <summary>
        /// Disposing does nothing here, and the fetch runs on to its end. Unity's Dispose aborts a
        /// running request and frees its data.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> assets = new Dictionary<string, byte[]>();

        internal static AssetBundle FromBytes(byte[] data)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries)
                    {
                        using (var s = entry.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.assets[entry.FullName] = m.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>
        /// The bundle is read from disk before this call returns, so the request is already done.
        /// Unity loads the bundle in the background.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null };
        }

        /// <summary>A name matches an asset's path or its path without the extension.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            var data = assets.Where(a => a.Key == name || Path.ChangeExtension(a.Key, null) == name).Select(a => a.Value).FirstOrDefault();
            if (data == null) return null;
            if (typeof(T) == typeof(Texture2D)) return Texture2D.FromPng(data) as T;
            return new TextAsset(data) as T;
        }

        /// <summary>
        /// The argument is ignored, and assets already returned stay usable. Unity destroys the
        /// loaded assets as well when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            assets.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
