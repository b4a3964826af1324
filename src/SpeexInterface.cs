using System;
using System.Linq;
using System.Runtime.InteropServices;

public class SpeexInterface{
    //最大采样
    const int SAMPLE = 8000;
    const int quality = 6;
//dll文件导入
#if UNITY_IPHONE
    [DllImport("__Internal")]
#else
    [DllImport("speex")]
#endif
    internal static extern void encoder_init_v(int quality,int code);
 
#if UNITY_IPHONE
    [DllImport("__Internal")]
#else
    [DllImport("speex")]
#endif
    internal static extern void encoder_dispose();
 
#if UNITY_IPHONE
    [DllImport("__Internal")]
#else
    [DllImport("speex")]
#endif
    internal static extern int  encoder_encode([In] short[] inData, int inCount, [In, Out] byte[] output, int outCount);
 
#if UNITY_IPHONE
    [DllImport("__Internal")]
#else
    [DllImport("speex")]
#endif
    internal static extern void decoder_init();
 
#if UNITY_IPHONE
    [DllImport("__Internal")]
#else
    [DllImport("speex")]
#endif
    internal static extern void decoder_dispose();
 
#if UNITY_IPHONE
    [DllImport("__Internal")]
#else
    [DllImport("speex")]
#endif
    internal static extern int decoder_decode([In, Out]byte[] inData, int inCount, [In, Out]short[] outData);

    //初始化Speex库
    public static void SpeexInit(int code)
    {
        try
        {
            SpeexInterface.SpeexInit(quality, code);
        }
        catch
        {
            
        }
    }
    //初始化Speex库
    public static void SpeexInit(int quality,int code)
    {
        try
        {
            SpeexInterface.encoder_init_v(quality,code);
            SpeexInterface.decoder_init();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }
    }
    //销毁Speex库
    public static void SpeexDispose()
    {
        try
        {
            SpeexInterface.decoder_dispose();
            SpeexInterface.encoder_dispose();
        }
        catch
        {
            
        }
        
    }
    //录音编码
    public static Byte[] SpeexEncode(float[] sourceData)
    {
        short[] sourceDataShort = new short[sourceData.Length];
        for(Int32 i =0; i < sourceData.Length;i++)
        {
            sourceDataShort[i] = (short)(sourceData[i]*short.MaxValue);
        }
       
        Byte[] encodeData = new Byte[short.MaxValue];
        
        Int32 encodeCount = SpeexInterface.encoder_encode(sourceDataShort,sourceData.Length,encodeData,short.MaxValue);
        encodeData = encodeData.Skip(0).Take(encodeCount).ToArray();
        return encodeData;
    }
    //播放音频的解码
    public static float[] SpeexDecode(Byte[] sourceData,int voiceTime)
    {
        short[] outData = new short[SAMPLE * voiceTime];
        int num =SpeexInterface.decoder_decode(sourceData, sourceData.Length, outData);
        float[] floatData = new float[num];
        for(Int32 i =0;i<num;i++)
        {
            floatData[i] = outData[i]/ (float)short.MaxValue;
        }
        return floatData;
    }
}
