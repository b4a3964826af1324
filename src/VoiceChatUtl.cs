/*
 * Records microphone audio, Speex-encodes it, splits it into fixed-size packets sent through
 * socketClient, and reassembles incoming packets per user for playback. Start must run before
 * anything else: it caches the device list, initialises Speex and creates the receive queue and
 * per-user packet dictionary. Sending runs StartRecord, then StopRecord, which stores the length
 * in seconds, then VoiceProcess, which encodes and chunks the data. On receive, RevClipData queues
 * raw bytes, and Update passes one per frame to CollectClipData. That method buffers packets by
 * user_id and, once the last index arrives, joins, decodes and plays them, keeping the clip for
 * PlayLastVoiceClip.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class VoiceChatUtl : MonoBehaviour
{
	/// <summary>
	/// Filled in Start; StartRecord and StopRecord read devices.Length, so they throw if called
	/// before Start has run.
	/// </summary>
	private static string[] devices = null;
	public static AudioClip clip;
	/// <summary>
	/// Whole seconds, written by StopRecord, copied into every outgoing packet and passed to
	/// SpeexDecode as the length to decode.
	/// </summary>
	public static int curAudioLength = 0;
	/// <summary>
	/// Used for Microphone.Start, for turning the sample position into seconds in StopRecord, and
	/// as the frequency of every playback clip.
	/// </summary>
	private const int RECORD_SAMPLE_RATE = 8000;
	private const int RECORD_MIN_TIME = 1;
	/// <summary>
	/// Also the clip buffer length: a non-looping recording stops by itself after 60 seconds.
	/// </summary>
	private const int RECORD_MAX_TIME = 60;
	private const int SPEEX_CODE = 18010;		//speex编码
	private const int SPEEX_QUALITY = 8;
	/// <summary>
	/// The size of VoiceData.data (its SizeConst). With Pack = 1 a packet marshals to 5 ints + 4000
	/// bytes + 1 int = 4024 bytes.
	/// </summary>
	private const int PACKAGE_DATA_SIZE = 4000; 
	/// <summary>
	/// Chooses Speex or raw float bytes on both the send and receive paths, so both ends must use
	/// the same setting.
	/// </summary>
	private static bool isSpeex = true;

	public static SocketClient socketClient = null;
	/// <summary>
	/// Packets are appended in arrival order and joined in that order; package_index is not used to
	/// sort them.
	/// </summary>
	private static Dictionary<int, List<VoiceData>> voiceDict;
	/// <summary>
	/// Holds the last fully assembled clip per user; each new complete message replaces it.
	/// </summary>
	static Dictionary<int, AudioClip> userAudioClips = new Dictionary<int, AudioClip>();
	private static List<byte[]> voiceCacheList;

	// Use this for initialization
	void Start()
	{
		// 获取设备名
		devices = Microphone.devices;
		
		// Only logs; devices stays an empty array, so StartRecord and StopRecord return false
		// instead of recording.
		if (devices.Length == 0) {
			Debug.Log("Microphone.devices is null");
		}
		SpeexInterface.SpeexInit(SPEEX_QUALITY,SPEEX_CODE);

		voiceCacheList = new List<byte[]>();
		voiceDict = new Dictionary<int, List<VoiceData>>();
	}

	/// <summary>
	/// 开始录音
	/// </summary>
	public static bool StartRecord()
	{
		Debug.Log("StartRecord");
		if (devices.Length == 0) {
			Debug.Log("No Record Device!");
			return false;
		}
		// Ends any recording still running on the default device so the new clip starts from an
		// idle microphone.
		Microphone.End(null);
		clip = Microphone.Start(null,false,RECORD_MAX_TIME,RECORD_SAMPLE_RATE);
		return true;
	}

	/// <summary>
	/// 取消录音
	/// </summary>
	public static void CancelRecord()
	{
		Microphone.End(null);
		curAudioLength = 0;
	}

	private static void ShowTip(string str)
	{
		LuaFramework.Util.CallMethod("ViewManager", "ShowTip", str);
	}

	public static void VoiceProcess(int userid, int roomID)
	{	
		SendVoiceDataByClip(userid, roomID);
	}

	/// <summary>
	/// 停止录音
	/// </summary>
	public static bool StopRecord()
	{
		Debug.Log("StopRecord");
		if (devices.Length == 0) {
			Debug.Log("No Record Device!");
			return false;
		}
		var length = 0;
		int position = Microphone.GetPosition(null);
		// Position is in samples. For example, 20000 / 8000 = 2 by integer division, so
		// curAudioLength becomes 3; the +1 is added even on an exact boundary (16000 gives 3).
		if (Microphone.IsRecording(null)) { 
			//midway stop
			length = position / RECORD_SAMPLE_RATE;
			curAudioLength = length + 1;
		} else {  
			//max length stop
			length = RECORD_MAX_TIME;
			curAudioLength = RECORD_MAX_TIME;
		}
		Microphone.End(null);
		// This compares the unrounded value, so fewer than 8000 samples is rejected even though
		// curAudioLength has already been set.
		if (length < RECORD_MIN_TIME) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// 获取录音数据
	/// </summary>
	private static byte[] GetRecordData()
	{  
		Debug.Log("GetRecordData");
		byte[] clipData;
		// The Speex path reads only curAudioLength seconds of samples, while the raw path reads
		// the whole clip.
		if (isSpeex) {
			float[] compressData = GetData4Compress();
			clipData = SpeexInterface.SpeexEncode(compressData);
		}else{
			clipData = GetClipData();
		}
		Debug.Log("########SEND DATA: " + clipData);
		return clipData;
	}

	private static void SendVoiceDataByClip(int userid, int roomid)
	{
		byte[] clipData = GetRecordData();

		int dataLength = clipData.Length;
		// Ceiling division: 9500 bytes gives 9500 / 4000 = 2, remainder 1500, so 3 packets.
		int pkgNum = dataLength / PACKAGE_DATA_SIZE;
		if (dataLength % PACKAGE_DATA_SIZE != 0) {
			pkgNum += 1;
		}

		// Counting from 1 lets the receiver treat package_index equal to package_num as the final
		// packet.
		int dataIndex = 1;  // index from 1 to pkgNum
		int remainLength = dataLength;
		int offSet = 0;
		byte[] dataClip;
		// For 9500 bytes this sends two full 4000-byte packets and then one with 1500 valid bytes.
		while (remainLength > 0) {
			if (remainLength > PACKAGE_DATA_SIZE) {
				dataClip = new byte[PACKAGE_DATA_SIZE];
				System.Buffer.BlockCopy(clipData, offSet, dataClip, 0, PACKAGE_DATA_SIZE);
				SendVoiceClipData(userid, roomid, pkgNum, dataIndex, dataLength, dataClip, PACKAGE_DATA_SIZE);
				remainLength -= PACKAGE_DATA_SIZE;	
				offSet += PACKAGE_DATA_SIZE;
				dataIndex ++;
			}else{
				// The last chunk is still sized to PACKAGE_DATA_SIZE to match the fixed array in
				// VoiceData; the tail stays zero, and dataLength tells the receiver how much is
				// real.
				dataClip = new byte[PACKAGE_DATA_SIZE];
				System.Buffer.BlockCopy(clipData, offSet, dataClip, 0, remainLength);
				SendVoiceClipData(userid, roomid, pkgNum, dataIndex, dataLength, dataClip, remainLength);
				offSet += remainLength;
				remainLength = 0;
				dataIndex ++;
			}
		}
		if (dataLength != offSet) {
			Debug.LogError("SendVoiceDataByClip, data clip error");
		}
	}

	private static void SendVoiceClipData(int userid, int roomid, int pkgNum, int index, int totalDataLength, byte[] dataClip, int dataLength)
	{
		Debug.Log("SendVoiceClipData");
		VoiceData voiceData = new VoiceData();
		voiceData.user_id 			= userid;
		voiceData.package_num 		= pkgNum;
		voiceData.package_index 	= index;
		voiceData.totalData_length 	= totalDataLength;
		voiceData.audioLength 	= curAudioLength;
		voiceData.data 				= dataClip;
		voiceData.data_length 		= dataLength;
		ushort request_cmd = 0x27A3;
		// When no socketClient is set, the packet is built and then dropped without any error.
		if (socketClient != null) {
			byte[] voiceBytes = StructToBytes (voiceData);
			socketClient.SendVoice(request_cmd, voiceBytes, (byte)NODE_TYPE.NODE_TYPE_GS, roomid);	
		}
	}

	/// <summary>
	/// Sends the whole recording as one VoiceData; only audioLength, data and data_length are set,
	/// so the package fields stay 0.
	/// </summary>
	private static void SendVoiceData(int id)
	{
		VoiceData voiceData = new VoiceData();
		voiceData.audioLength = curAudioLength;
		voiceData.data = GetRecordData();
		voiceData.data_length = voiceData.data.Length;
		Debug.Log("SendVoiceData");
		
		ushort request_cmd = 0x27A3;
		if (socketClient != null) {
			byte[] voiceBytes = StructToBytes (voiceData);
			socketClient.SendVoice(request_cmd, voiceBytes, (byte)NODE_TYPE.NODE_TYPE_GS, id);	
		}
	}

	/// <summary>
	/// 获取录音数据
	/// </summary>
	private static byte[] GetClipData()
	{
		if (clip == null) {
			Debug.Log("GetClipData audio.clip is null");
			return null;
		}

		Debug.Log("采样：" + clip.samples+"  通道:"+clip.channels);
		// The buffer holds one float per sample per channel.
		float[] floatData = new float[clip.samples * clip.channels];

		//读取录音数据
		clip.GetData(floatData, 0);

		// Each float takes 4 bytes; BlockCopy copies the raw memory in the platform's byte order.
		byte[] byteData = new byte[floatData.Length * 4];    // float转换为byte要✘4
        //float[] 转为 byte[] 
		System.Buffer.BlockCopy(floatData, 0, byteData, 0, byteData.Length);
		return byteData;
	}

	private static float[] GetData4Compress()
	{
		if (clip == null) {
			Debug.Log("GetClipData audio.clip is null");
			return null;
		}

		Debug.Log("采样：" + clip.samples+"  通道:"+clip.channels);
		// Sized from the recorded seconds, not the clip length; for example 8000 Hz × 3 s = 24000
		// floats.
		float[] floatData = new float[clip.frequency*curAudioLength];
		//读取录音数据
		clip.GetData(floatData, 0);

		return floatData;
	}

	/// <summary>
	/// 获取刚刚的录音数据，并播放
	/// </summary>
	public void PlayCurRecord(AudioSource audio)
	{
		if (clip == null) {
			Debug.Log("GetClipData audio.clip is null");
			return;
		}
		// Plays the shared recording clip through the caller's source.
		audio.clip = clip;
		audio.mute = false;
		audio.Play();
	}

	/// <summary>
	/// 处理收到的PACK_VOICE数据包
	/// </summary>
	public static void RevClipData(byte [] data)
	{
		// Only queues the packet; decoding happens later in Update on the main thread, where
		// Unity's audio APIs can be used.
		voiceCacheList.Add(data);
	}

	void Update()
	{
		// Handles at most one packet per frame, in FIFO order.
		if (voiceCacheList != null && voiceCacheList.Count > 0) {
			byte[] data = voiceCacheList[0];
			voiceCacheList.RemoveAt(0);
			CollectClipData(data);
		}
	}

	public static void CollectClipData(byte [] data)
	{
		Debug.Log("CollectClipData");
		// Returns null when the buffer is shorter than the 4024-byte marshalled struct.
		object voiceObj = BytesToStuct(data, typeof(VoiceData));
		if (voiceObj == null) {
			Debug.LogError("CollectClipData packet too short");
			return;
		}
		VoiceData voiceData = (VoiceData)voiceObj;
		// Keeps data_length between 0 and the array size, so the BlockCopy calls below stay in
		// bounds.
		if (!IsDataLengthValid(voiceData)) {
			Debug.LogError("CollectClipData data length Error");
			return;
		}
		if (voiceDict.ContainsKey(voiceData.user_id)) {
			voiceDict[voiceData.user_id].Add(voiceData);
		}else{
			List<VoiceData> voiceList = new List<VoiceData>();
			voiceList.Add(voiceData);
			voiceDict.Add(voiceData.user_id, voiceList);
		}
		// 所有数据包到齐，播放整条数据
		if (voiceData.package_index < voiceData.package_num) {
			return;
		}
		List<VoiceData> userVoiceList = voiceDict[voiceData.user_id];
		// The total must fit in the buffered packets; for example, 3 packets allow up to 12000
		// bytes. The long cast keeps Count × 4000 from overflowing.
		if (voiceData.totalData_length < 0 || voiceData.totalData_length > (long)userVoiceList.Count * PACKAGE_DATA_SIZE) {
			Debug.LogError("CollectClipData total length Error");
			userVoiceList.Clear();
			voiceDict.Remove(voiceData.user_id);
			return;
		}
		byte[] byteData = new byte[voiceData.totalData_length];
		int offSet = 0;
		for (int i = 0; i < userVoiceList.Count; i++) {
			VoiceData voice = userVoiceList[i];
			// Each packet must fit in the space left; if one does not, the user's whole buffer is
			// discarded.
			if (voice.data_length > byteData.Length - offSet) {
				Debug.LogError("CollectClipData length Error");
				userVoiceList.Clear();
				voiceDict.Remove(voiceData.user_id);
				return;
			}
			System.Buffer.BlockCopy(voice.data, 0, byteData, offSet, voice.data_length);
			offSet += voice.data_length;
		}
		// A mismatch is only logged; the data is still played.
		if (offSet != voiceData.totalData_length) {
			Debug.LogError("CollectClipData length Error");
		}

		PlayCollectedData(voiceData.user_id, byteData,voiceData.audioLength);

		// Clearing the buffer lets the user's next message start from an empty list.
		userVoiceList.Clear();
		voiceDict.Remove(voiceData.user_id);
	}

	public static void PlayCollectedData(int userId,byte[] data,int audioLength)
	{
		Debug.Log("REV:PlayCollectedData");
		float[] floatData;
		if (isSpeex) {
			// The decoder is given the sender's recorded seconds.
			floatData = SpeexInterface.SpeexDecode(data,audioLength);
		}else{
			floatData = new float[data.Length];
			System.Buffer.BlockCopy(data, 0, floatData, 0, floatData.Length);
		}
		// Creates a mono, non-streamed clip at 8000 Hz whose sample count equals the decoded float
		// count.
		AudioClip buyClipInMem = AudioClip.Create("PlayClipData", floatData.Length, 1, RECORD_SAMPLE_RATE, false);
		buyClipInMem.SetData(floatData, 0);

		// Stored before playback so PlayLastVoiceClip can replay it later.
		userAudioClips[userId] = buyClipInMem;
		LuaFramework.Util.CallMethod("Game", "PlayReceivedChatData", userId, audioLength);
		// PlayClipAtPoint creates a temporary audio source at the origin.
		AudioSource.PlayClipAtPoint(buyClipInMem, new Vector3(0,0,0));
	}

	/// <summary>
	/// Plays one packet on its own without reassembly, decoding only its first data_length bytes.
	/// </summary>
	public static void PlayClipData(byte [] data)
	{
		Debug.Log("REV:PlayClipData");
		float[] floatData;

		object voiceObj = BytesToStuct(data, typeof(VoiceData));
		if (voiceObj == null) {
			Debug.LogError("PlayClipData packet too short");
			return;
		}
		VoiceData voiceData = (VoiceData)voiceObj;
		if (!IsDataLengthValid(voiceData)) {
			Debug.LogError("PlayClipData data length Error");
			return;
		}
		if (isSpeex) {
			byte[] dataClip = new byte[voiceData.data_length];
			System.Buffer.BlockCopy(voiceData.data, 0, dataClip, 0, voiceData.data_length);
			floatData = SpeexInterface.SpeexDecode(dataClip,voiceData.audioLength);
		}else{
			floatData = new float[data.Length];
			System.Buffer.BlockCopy(data, 0, floatData, 0, floatData.Length);
		}
		AudioClip buyClipInMem = AudioClip.Create("PlayClipData", floatData.Length, 1, RECORD_SAMPLE_RATE, false);
		buyClipInMem.SetData(floatData, 0);

		AudioSource.PlayClipAtPoint(buyClipInMem, new Vector3(0,0,0));
	}

	//调试
	public static void SaveData2Local()
	{
		Debug.Log("SaveData2Local");
		byte[] clipData;
		if (isSpeex) {
			float[] compressData = GetData4Compress();
			clipData = SpeexInterface.SpeexEncode(compressData);
		}else{
			clipData = GetClipData();
		}

		if(!System.IO.Directory.Exists(Application.persistentDataPath + "/AssetsFiles"))
		{
			System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/AssetsFiles");
		}
		string path = Application.persistentDataPath + @"/AssetsFiles/time.txt";
		System.IO.File.WriteAllText(path, "时间=" + Time.time);

		string path2 = Application.persistentDataPath + @"/AssetsFiles/soundfile.wav";
		Debug.Log(path2);
		Debug.Log("clipData is bull =="+ (clipData == null));
		if (clipData != null) {
			System.IO.File.WriteAllBytes(path2, clipData);
		}
	}

	//调试
	public static void PlayLocalClipData()
	{
		Debug.Log("PlayLocalClipData");
		string path2 = Application.persistentDataPath + @"/AssetsFiles/soundfile.wav";
		if(!System.IO.File.Exists(path2))
		{
			Debug.Log("文件不存在："+ path2);
			return;
		}
		byte[] data = System.IO.File.ReadAllBytes(path2);
		float[] floatData;
		if (isSpeex) {
			// Decodes with the current curAudioLength, so it matches the saved file only if no
			// recording has happened since.
			floatData = SpeexInterface.SpeexDecode(data,curAudioLength);
		}else{
			floatData = new float[data.Length];
			System.Buffer.BlockCopy(data, 0, floatData, 0, floatData.Length);
		}
		AudioClip buyClipInMem = AudioClip.Create("playRecordClip", floatData.Length, 1, RECORD_SAMPLE_RATE, false);
		buyClipInMem.SetData(floatData, 0);

		AudioSource.PlayClipAtPoint(buyClipInMem,new Vector3(0, 0,0));
	}

	public static int PlayLastVoiceClip(int user_dbid){
		AudioClip clip;
		if (userAudioClips.TryGetValue(user_dbid, out clip)) {
			AudioSource.PlayClipAtPoint(clip,new Vector3(0, 0,0));
			// Rounds the clip length down and adds 1; for example 2.4 s returns 3. It returns -1
			// when the user has no stored clip.
			return (int)clip.length + 1;
		}
		return -1;
	}

	public static bool RemoveUserLastClip(int user_dbid)
	{
		// Returns true only if a clip was stored for that user.
		return userAudioClips.Remove(user_dbid);
	}

	private static bool IsDataLengthValid(VoiceData voiceData)
	{
		return voiceData.data != null && voiceData.data_length >= 0 && voiceData.data_length <= voiceData.data.Length;
	}

	/// <summary>
	/// Marshals through a temporary unmanaged buffer of Marshal.SizeOf bytes, which is 4024 for
	/// VoiceData.
	/// </summary>
	private static byte[] StructToBytes(System.Object structObj)
	{
		// 得到结构体的大小
		int size = Marshal.SizeOf(structObj);

		// 创建byte数组
		byte[] bytes = new byte[size];

		// 分配第一个内存
		IntPtr structPtr = Marshal.AllocHGlobal(size);

		// 将数据转到第一个内存中
		Marshal.StructureToPtr(structObj, structPtr, false);

		// 数据转到bytes中
		Marshal.Copy(structPtr, bytes, 0, size);

		// 释放第一个内存
		Marshal.FreeHGlobal(structPtr);

		// 返回数据
		return bytes;
	}

	/// <summary>
	/// The inverse of StructToBytes: it reads only the first SizeOf bytes and ignores any extra.
	/// </summary>
	private static object BytesToStuct(byte[] bytes, System.Type type)
	{
		// 得到结构体的大小
		int size = Marshal.SizeOf(type);
        
		// 如果大小小于目标数据，则错误
		if (size > bytes.Length) 
			return null;
        
		// 分配结构体大小的内存空间
		IntPtr structPtr = Marshal.AllocHGlobal(size);
        
		// 将byte数组拷贝到分配好的内存空间
		Marshal.Copy(bytes, 0, structPtr, size);
        
		// 将内存空间转换为目标结构体
		object obj = Marshal.PtrToStructure(structPtr, type);

		// 释放内存空间
		Marshal.FreeHGlobal(structPtr);

		// 返回结构体
		return obj;

	}


	/// <summary>
	/// Field order is the wire order: five ints, 4000 data bytes, then data_length, with ints in
	/// native byte order and no padding because of Pack = 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	private struct VoiceData {
		public int user_id;
		public int package_num;
		public int package_index;
		public int totalData_length;
		public int audioLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = PACKAGE_DATA_SIZE)]
		public byte [] data;
		public int data_length;
	}
}
