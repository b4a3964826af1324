/*
 * Declares fixed-layout network message structures, plus the delegate and enum types used
 * alongside them. Every struct uses sequential layout with Pack = 1, so marshalled fields sit next
 * to each other with no padding. GameDataHeader embeds a Header followed by an int tag. NODE_TYPE
 * numbers the server node kinds, running 1 to 10 and then jumping to 39.
 */
using System;
using System.Runtime.InteropServices;


    public delegate void CSFunction(params System.Object[] args);

    /// <summary>
    /// Marshals to 15 bytes: the 11-byte Header plus a 4-byte tag.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GameDataHeader
    {
        public Header header;
        public int tag;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HEAD_BASE
    {
        public byte iTargetType;	//消息处理结点类型
        public ushort iServerID;	//消息处理的节点编号
        public ushort reve;		    //保留位
        public uint dwReserve;	    //备用位
        public ushort nCommand;		//消息序列号
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Header
    {
        public byte m_NodeType;
        public uint m_NodeID;
        public uint m_Reserve;
        public ushort m_Command;
    };

    public delegate System.Object LuaToParamFunc(IntPtr L);
    public delegate void ManualFunction(TryCatchInfo info);

    enum NODE_TYPE
    {
        NODE_TYPE_HALL	= 1,		//大厅
        NODE_TYPE_PS	= 2,		//PS中继服务器
        NODE_TYPE_MC	= 3,		//比赛服务器
        NODE_TYPE_GS	= 4,		//游戏服务器
        NODE_TYPE_CC	= 5,		//中心缓存服务器
        NODE_TYPE_CS	= 6,		//各种服务器的配置服务器
        NODE_TYPE_SG	= 7,		//用户账号及权限数据服务器
        NODE_TYPE_IS	= 8,		//接口服务器
        NODE_TYPE_DBE	= 9,		//数据库扩展服务器
        NODE_TYPE_CHAT	= 10,		//聊天服务器
        NODE_TYPE_GD	= 39,		//游戏下载服务器
    };


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReqFullVersion
    {
        public int nError;
        public int nGameID;         // Gameid
        public int lVersion;        // 现在的版本或者次版本 服务器上保存的
        public int lPlatform;       // 是那个平台
        public int lUpdateFlag;     // 更新标志 1 强制更新 2非强制
        public int lBigVersion;		// 大版本
        public int lVersionSize;    // 应用程序大小
        public int lReserved1;		// 备用位
    };
