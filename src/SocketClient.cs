using System;
using System.Net.Sockets;

/// <summary>
/// TCP connection to the game server. A frame is the 2-byte length of what follows, the packed
/// GameDataHeader and the body.
/// </summary>
public class SocketClient
{
    TcpClient client;

    public SocketClient(string host, int port)
    {
        client = new TcpClient(host, port);
    }

    public unsafe void SendVoice(ushort cmd, byte[] body, byte nodeType, int nodeId)
    {
        GameDataHeader head = new GameDataHeader();
        head.header.m_NodeType = nodeType;
        head.header.m_NodeID = (uint)nodeId;
        head.header.m_Command = cmd;
        int headSize = sizeof(GameDataHeader);
        byte[] frame = new byte[2 + headSize + body.Length];
        BitConverter.GetBytes((ushort)(headSize + body.Length)).CopyTo(frame, 0);
        fixed (byte* p = &frame[2])
            *((GameDataHeader*)p) = head;
        body.CopyTo(frame, 2 + headSize);
        client.GetStream().Write(frame, 0, frame.Length);
    }
}
