// Stand-ins for the two TCP servers, on 127.0.0.1 (TcpStandIn, the listener the HTTP stand-ins
// share too): the version server (a 2-byte length and a
// ReqFullVersion each way; it answers with the versions it was given) and the game server (keeps
// every frame a client sends: the 2-byte length, then that many bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    public abstract class TcpStandIn : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        protected TcpStandIn()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() =>
                    {
                        using (client)
                        {
                            try
                            {
                                Serve(client.GetStream());
                            }
                            catch (IOException)
                            {
                            }
                        }
                    });
                }
            });
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        protected abstract void Serve(NetworkStream stream);

        /// <summary>Reads one frame: a 2-byte length, then the body; null when the client has gone.</summary>
        protected static byte[] ReadFrame(NetworkStream stream)
        {
            var length = new byte[2];
            if (stream.ReadAtLeast(length, 2, false) < 2) return null;
            var body = new byte[BitConverter.ToUInt16(length, 0)];
            stream.ReadExactly(body);
            return body;
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public class VersionServer : TcpStandIn
    {
        readonly int bigVersion, version, versionSize;
        public int replyDelayMs;
        public readonly List<(int gameId, int platform)> requests = new List<(int, int)>();

        public VersionServer(int bigVersion, int version, int versionSize)
        {
            this.bigVersion = bigVersion;
            this.version = version;
            this.versionSize = versionSize;
        }

        protected override void Serve(NetworkStream stream)
        {
            byte[] request = ReadFrame(stream);
            if (request == null || request.Length < 32) return;
            lock (requests) requests.Add((BitConverter.ToInt32(request, 4), BitConverter.ToInt32(request, 12)));
            Thread.Sleep(replyDelayMs);
            var reply = new byte[34];
            reply[0] = 32;
            Array.Copy(request, 0, reply, 2, 32);
            BitConverter.GetBytes(version).CopyTo(reply, 2 + 8);
            BitConverter.GetBytes(bigVersion).CopyTo(reply, 2 + 20);
            BitConverter.GetBytes(versionSize).CopyTo(reply, 2 + 24);
            stream.Write(reply, 0, reply.Length);
            stream.ReadAtLeast(new byte[1], 1, false);
        }
    }

    public class GameServer : TcpStandIn
    {
        public readonly List<byte[]> frames = new List<byte[]>();

        protected override void Serve(NetworkStream stream)
        {
            for (byte[] frame; (frame = ReadFrame(stream)) != null;)
            {
                lock (frames) frames.Add(frame);
            }
        }
    }
}
