/*
 * Asks a version-update server over TCP for the version information of one game and platform, then
 * passes the answer to the Lua-side UpdateManager. ConnectUpdateServer starts an asynchronous
 * connect. ConnectCallback then sends a single request through SendData and starts reading a
 * 2-byte length header in RecvHeader, which reads a body of that length in Receive. Both
 * directions carry the raw in-memory bytes of the ReqFullVersion struct, converted by MakeHeader
 * and GetReqFullVersion. The isTimeout flag, guarded by locker, is shared by TimeOut and Receive,
 * so only the first of a reply or a timeout reaches UpdateManager, and either one then
 * disconnects.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.Linq;
using LuaFramework;

public class ConnectUpdate
{
    public Socket clientSocket;

    //根据客户请求填写 
    public int _nGameID;// 游戏ID号
    public int _lPlatform;//平台

    private static object locker = new object();
    /// <summary>
    /// Size of the request struct in bytes, sent as the 2-byte length prefix of each request; the
    /// cast to short means the struct must stay below 32768 bytes.
    /// </summary>
    private static unsafe short FullVersionLen = (short)sizeof(ReqFullVersion);
    /// <summary>
    /// Becomes true once a reply has been dispatched or a timeout reported; nothing in this class
    /// sets it back, so later callbacks on this instance stop early.
    /// </summary>
    private bool isTimeout;

    /// <summary>
    /// Count of header bytes read so far into headData, reset to 0 once both bytes are in.
    /// </summary>
    private int lLen = 0;

    /// <summary>
    /// Buffer for the 2-byte body length, decoded by BitConverter in the machine's byte order.
    /// </summary>
    private byte[] headData = new byte[2];

    ~ConnectUpdate() {
    }

    /// <summary>
    /// 连接服务器
    /// </summary>
    /// <param name="IP">IP</param>
    /// <param name="Port">端口</param>
    public void ConnectUpdateServer(string IP, int Port,int gameid, int lplatform)
    {
		// An already connected socket is kept as is, and the new game ID and platform are ignored.
		if (clientSocket!=null&&clientSocket.Connected)
        {

            return;
        }
        _nGameID = gameid;
        _lPlatform = lplatform;

        string file = "/mnt/sdcard/qp.game.cache/UpdateServer.txt";
        if (File.Exists(file))
        {
            // When the file exists, its text replaces the arguments: "host:1234" gives IP "host"
            // and Port 1234; text without ':' makes ipAndPort[1] throw.
            string[] ipAndPort = File.ReadAllText(file).Split(':');
            IP = ipAndPort[0];
            Port = int.Parse(ipAndPort[1]);
        }

        IPAddress ip;
        // The parsed address is used only for its AddressFamily, while BeginConnect below still
        // gets the IP string.
        if (!Util.ParseIpFromHost(IP, out ip))
        {
            Util.LogError(string.Format("Parse ip from {0} failed", IP));
            return;
        }
        //clientSocket需重连，否则Connect失败
        clientSocket = new Socket(ip.AddressFamily,
                                        SocketType.Stream,
                                        ProtocolType.Tcp);

        Util.Log(string.Format("版本更新服务器=========>IP={0}  port={1}\tGameID={2}\tPlatform={3}", IP, Port, gameid, lplatform));
        // The socket is passed as state, so ConnectCallback can end the connect on the same
        // object.
        clientSocket.BeginConnect(
            IP,
            Port,
            new AsyncCallback(ConnectCallback),
            clientSocket
        );
    }
    //服务器断开或网络错误导致超时
    public void TimeOut()
    {
        // The check and set happen under one lock, so TimeOut and a reply arriving in Receive
        // cannot both notify UpdateManager.
        lock (locker)
        {
            if (isTimeout)
            {
                return;
            }
            isTimeout = true;
            // Called directly on the caller's thread, whereas a reply is queued through
            // Main.inst.PendingAction.
            Util.CallMethod("UpdateManager", "ConnectUpdateTimeOut");
        }

        Util.LogError("版本服务器没有返回消息，不求等了！");
        DisConnect();
    }

    /// <summary>
    /// 发送完成回调函数
    /// </summary>
    /// <param name="asyncConnect"></param>
    private void SendCallback(IAsyncResult asyncConnect)
    {
        Socket _clientSocket = (Socket)asyncConnect.AsyncState;

        try
        {
            // A send failure is only logged; the connection stays open and the header read goes
            // on.
            _clientSocket.EndSend(asyncConnect);
        }
        catch (Exception e)
        {
            Util.LogError(e.ToString());
        }
    }

    /// <summary>
    /// 接收连接信息回调函数
    /// </summary>
    /// <param name="asyncConnect"></param>
    private void ConnectCallback(IAsyncResult asyncConnect)
    {
        // After a timeout, a late connect result is ignored.
        if (isTimeout)
        {
            return;
        }
        if (clientSocket.Connected)
        {
            Socket _clientSocket = (Socket)asyncConnect.AsyncState;
            // The request is sent before the first header read is started, and every reply header
            // is read into the shared headData.
            _clientSocket.EndConnect(asyncConnect);
            SendData();
            Util.Log("数据更新服务器连接成功！");
            clientSocket.BeginReceive(headData, 0, headData.Length, SocketFlags.None,
                            new AsyncCallback(RecvHeader), clientSocket);
        }
        else
        {
            Util.LogError("连接版本服务器失败！");
            // UpdateManager is not told about a failed connect here.
            clientSocket.Close();
        }
    }

    private void RecvHeader(IAsyncResult aResult)
    {
        try
        {
            // A closed socket or an already reported result ends the read chain silently.
            if (!clientSocket.Connected || isTimeout)
            {
                return;
            }
            int received = clientSocket.EndReceive(aResult);
            // Zero bytes means the peer closed the connection.
            if (received == 0)
            {
                DisConnect();
                return;
            }
            lLen += received;
            // The header can arrive in pieces: 1 byte then 1 byte gives lLen 1, a read of 1 byte
            // at offset 1, then lLen 2.
            if (lLen == 2)
            {
                lLen = 0;
                // On a little-endian machine, bytes 0x20 0x00 give a body length of 32; a negative
                // length makes the array allocation throw, which the catch below turns into a
                // disconnect.
                Int16 len = System.BitConverter.ToInt16(headData, 0);
                SocketData socketData = new SocketData();
                socketData.bodySize = len;
                socketData.bodyData = new byte[len];
                // The SocketData travels as state so Receive can track progress; nowSize starts at
                // 0.
                clientSocket.BeginReceive(socketData.bodyData, 0, socketData.bodySize, SocketFlags.None,
                    new AsyncCallback(Receive), socketData);
            }
            else
            {
                clientSocket.BeginReceive(headData, lLen, headData.Length - lLen, SocketFlags.None, new AsyncCallback(RecvHeader), clientSocket);
            }

        }
        catch (Exception e)
        {
            // Any failure in the header read closes the connection.
            DisConnect();
            Debug.Log(e.ToString());
        }

    }

    /// <summary>
    /// 接收消息回调函数
    /// </summary>
    /// <param name="asyncConnect"></param>
    private void Receive(IAsyncResult asyncConnect)
    {
        try
        {
            if (!clientSocket.Connected)
            {
                return;
            }
            SocketData socketData = asyncConnect.AsyncState as SocketData;
            int received = clientSocket.EndReceive(asyncConnect);
            if (received == 0)
            {
                DisConnect();
                return;
            }
            // The body can also arrive in pieces: with bodySize 32, a first read of 20 leaves
            // nowSize 20, and the next read asks for 12 bytes at offset 20.
            socketData.nowSize += received;
            if (socketData.nowSize == socketData.bodySize)
            {
                //保存数据到缓存
                if (socketData.bodySize > 0)
                {
                    byte[] reveData = new byte[socketData.bodySize];
                    Array.Copy(socketData.bodyData, 0, reveData, 0, socketData.bodySize);
                    // A body shorter than the struct throws here, outside the inner try, so the
                    // outer catch disconnects.
                    ReqFullVersion RFV = GetReqFullVersion(reveData);
                    string info = string.Format("获得版本信息=> lBigVersion:{0}\nlPlatform:{1}\nlReserved1:{2}\nlUpdateFlag:{3}" +
                        "\nlVersion:{4}\nlVersionSize:{5}\nError:{6}\nGameID:{7}",
                        RFV.lBigVersion, RFV.lPlatform, RFV.lReserved1, RFV.lUpdateFlag, RFV.lVersion, 
                        RFV.lVersionSize, RFV.nError, RFV.nGameID);
                    Util.Log(info);
                    try
                    {
                        // First of reply or timeout wins: if TimeOut already ran, the reply is
                        // dropped.
                        lock (locker)
                        {
                            if (isTimeout)
                            {
                                return;
                            }
                            isTimeout = true;
                            // The Lua call is queued with Main.inst.PendingAction rather than made
                            // on this socket callback thread; it passes lBigVersion, lVersion and
                            // lVersionSize.
                            Main.inst.PendingAction(() =>
                            {
                                Util.CallMethod("UpdateManager", "ConnectUpdateCallBack", RFV.lBigVersion, RFV.lVersion, RFV.lVersionSize);
                            });
                        }
                        // One reply ends the exchange: the socket is closed and the return skips
                        // the next header read.
                        DisConnect();
                        return;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
                // Reached only for a zero-length body or after the inner catch logged an error;
                // reading then resumes with the next header.
                clientSocket.BeginReceive(headData, 0, headData.Length, SocketFlags.None,
                new AsyncCallback(RecvHeader), clientSocket);
            }
            else
            {
                //还有数据
                clientSocket.BeginReceive(socketData.bodyData, socketData.nowSize,
                                        socketData.bodySize - socketData.nowSize, SocketFlags.None,
                                        new AsyncCallback(Receive), socketData);
            }
        }
        catch (Exception e)
        {
            DisConnect();
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// 发送消息
    /// </summary>
    public void SendData()
    {
        // The message is the 2-byte struct size followed by the struct bytes,
        // sizeof(ReqFullVersion) + 2 bytes in all; only nGameID and lPlatform are set, and every
        // other field keeps its default.
        if (clientSocket.Connected)
        {
            ReqFullVersion request = new ReqFullVersion();
            request.nGameID = _nGameID;
            request.lPlatform = _lPlatform;
            byte[] data_FullVersionLen = System.BitConverter.GetBytes(FullVersionLen);
            byte[] headInfo = MakeHeader(request);

            var arr = data_FullVersionLen.Concat(headInfo).ToArray();

            clientSocket.BeginSend(arr, 0, arr.Length,
                                        SocketFlags.None, new AsyncCallback(SendCallback), clientSocket);
        }
        else
            DisConnect();
    }


    //断开连接
    public void DisConnect()
    {
        if (clientSocket != null)
        {
            // Disconnect is called only on a connected socket, but Close runs either way.
            if (clientSocket.Connected)
                clientSocket.Disconnect(true);
            clientSocket.Close();
            Util.Log("已经成功断开与版本服务连接！");
        }

    }
    /// <summary>
    /// 结构体转换协议头
    /// </summary>
    static unsafe byte[] MakeHeader(ReqFullVersion head)
    {
        // Copies the struct's memory layout byte for byte, so the wire format follows the struct
        // layout and machine byte order.
        byte[] arr = new byte[sizeof(ReqFullVersion)];
        fixed (byte* p = arr)
            *((ReqFullVersion*)p) = head;
        return arr;
    }
    /// <summary>
    /// 字节流转成版本信息结构体
    /// </summary>
    /// <param name="arr"></param>
    /// <returns></returns>
    static unsafe ReqFullVersion GetReqFullVersion(byte[] arr)
    {
        // Shorter input is rejected; extra bytes past the struct size are ignored.
        if (arr.Length < sizeof(ReqFullVersion))
        {
            throw new ArgumentException();
        }
        ReqFullVersion reqFullVersion;
        fixed (byte* p = arr)
            reqFullVersion = *((ReqFullVersion*)p);
        return reqFullVersion;
    }
}

/// <summary>
/// 数据头大小
/// </summary>
public class SocketData
{
    public int bodySize;//数据体大小
    public int nowSize;//数据已接收
    public byte[] bodyData;//数据体数组
}
