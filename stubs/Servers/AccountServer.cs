// Stand-in for the U8 account server (a sign-in service): getToken gives a new user for a request
// whose sign checks out; getOrderID gives a new order id. It never reports anything as paid.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Servers
{
    public class AccountServer : HttpStandIn
    {
        readonly string appKey;
        int lastId = 1000;
        public readonly List<Dictionary<string, string>> received = new List<Dictionary<string, string>>();

        public AccountServer(string appKey)
        {
            this.appKey = appKey;
        }

        static string Md5(string text)
        {
            return System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower();
        }

        /// <summary>URL-encodes as Java's URLEncoder does: the client signs the text encoded this way.</summary>
        static string JavaUrlEncode(string text)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                char c = (char)b;
                if (char.IsAsciiLetterOrDigit(c) || ".-*_".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        static byte[] Answer(int state, object data)
        {
            return JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object> { { "state", state }, { "data", data } });
        }

        protected override (int, byte[]) Handle(string method, string path, Dictionary<string, string> form)
        {
            lock (received) received.Add(form);
            string f(string key) => form.TryGetValue(key, out var v) ? v : "";
            if (path == "/u8server/user/getToken")
            {
                string sign = Md5("appID=" + f("appID") + "channelID=" + f("channelID") + "extension=" + f("extension") + appKey);
                if (sign != f("sign")) return (200, Answer(2, "sign error"));
                int id = ++lastId;
                return (200, Answer(1, new Dictionary<string, string>
                {
                    { "userID", id.ToString() }, { "sdkUserID", "sdk" + id }, { "username", "user" + id },
                    { "sdkUserName", "sdkuser" + id }, { "token", Md5(id + appKey) }
                }));
            }
            if (path == "/u8server/pay/getOrderID")
            {
                var text = new StringBuilder();
                foreach (string key in new[] { "userID", "productID", "productName", "productDesc", "money", "roleID", "roleName", "serverID", "serverName" })
                {
                    text.Append(key).Append('=').Append(f(key)).Append('&');
                }
                text.Append("extension=").Append(f("extension")).Append(appKey);
                if (Md5(JavaUrlEncode(text.ToString())) != f("sign")) return (200, Answer(2, "sign error"));
                return (200, Answer(1, new Dictionary<string, string> { { "orderID", (++lastId).ToString() }, { "extension", "money=" + f("money") } }));
            }
            return (404, new byte[0]);
        }
    }
}
