// Shared part of the HTTP stand-ins: a minimal HTTP/1.1 server on 127.0.0.1 (one request a
// connection, over TcpStandIn). Request targets may be absolute (as a client sends them to a proxy).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers
{
    public abstract class HttpStandIn : TcpStandIn
    {
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Answers a request: the status and the body.</summary>
        protected abstract (int status, byte[] body) Handle(string method, string path, Dictionary<string, string> form);

        protected override void Serve(NetworkStream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return;
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split("\r\n");
            string[] request = lines[0].Split(' ');
            int length = 0;
            foreach (string line in lines)
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
            }
            var body = new byte[length];
            stream.ReadExactly(body);
            var target = new Uri(new Uri("http://localhost"), request[1]);
            var form = new Dictionary<string, string>();
            foreach (string pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            var (status, content) = Handle(request[0], Uri.UnescapeDataString(target.AbsolutePath), form);
            byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (HttpStatusCode)status +
                "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(header, 0, header.Length);
            stream.Write(content, 0, content.Length);
        }
    }
}
