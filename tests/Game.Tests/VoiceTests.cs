/*
 * Drives the voice chat utility against stubbed Unity audio, a fake microphone and a local game
 * server. The constructor fills the microphone with a 4-second, 440 Hz tone at 8000 samples per
 * second. It also builds the startup scene, starts Lua and clears any socket client. Each test
 * records or injects Speex packets through the static VoiceChatUtl state. It then reads back what
 * was sent, logged or handed to AudioSource.played.
 */
using System;
using System.IO;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

public class VoiceTests : GameTest
{
    /// <summary>
    /// Size of the prefix the server frames carry before the voice payload: a type byte at 0, an
    /// int at 1 and a ushort at 9, so the payload starts at 15.
    /// </summary>
    const int Header = 15;

    public VoiceTests()
    {
        // 32000 samples at amplitude 0.5, so a full-tone stretch has an RMS of about 0.354, inside
        // the 0.15–0.6 range the playback checks allow.
        Microphone.samples = Enumerable.Range(0, 8000 * 4).Select(i => 0.5f * (float)Math.Sin(i * 2 * Math.PI * 440 / 8000)).ToArray();
        StartupScene.Build();
        StartLua();
        Engine.Frame();
        // Starts each test with no client, so a VoiceProcess call sends nothing until a test
        // assigns one.
        VoiceChatUtl.socketClient = null;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    static double Energy(float[] samples)
    {
        // Root-mean-square level of the samples, used to tell the decoded tone from silence or
        // noise.
        return Math.Sqrt(samples.Select(s => (double)s * s).Average());
    }

    static float[] Samples(AudioClip clip)
    {
        var data = new float[clip.samples];
        clip.GetData(data, 0);
        return data;
    }

    /// <summary>Records 2.5 s of the tone: 3 seconds to send.</summary>
    static void Record()
    {
        Assert.True(VoiceChatUtl.StartRecord());
        Frames(150);
        Assert.True(VoiceChatUtl.StopRecord());
        Assert.Equal(3, VoiceChatUtl.curAudioLength);
    }

    [Fact]
    public void RecordingLengths()
    {
        Record();
        Assert.True(VoiceChatUtl.StartRecord());
        Frames(30);
        // 30 frames is too short for a recording to be kept, so stopping reports failure.
        Assert.False(VoiceChatUtl.StopRecord());
        VoiceChatUtl.CancelRecord();
        // Cancelling also resets the stored length to zero.
        Assert.Equal(0, VoiceChatUtl.curAudioLength);
    }

    [Fact]
    public void NoMicrophone()
    {
        string[] devices = Microphone.devices;
        Microphone.devices = new string[0];
        try
        {
            // Restart and rebuild so the utility sees the emptied device list; the finally block
            // restores it for later tests.
            Restart();
            StartupScene.Build();
            Engine.Frame();
            Assert.False(VoiceChatUtl.StartRecord());
            Assert.False(VoiceChatUtl.StopRecord());
        }
        finally
        {
            Microphone.devices = devices;
        }
    }

    [Fact]
    public void ARecordingIsSentInPacketsThenReassembledDecodedAndPlayed()
    {
        using (var server = new GameServer())
        {
            Record();
            // With the client still null, only the next call, made after a client exists, is
            // expected to produce the two frames.
            VoiceChatUtl.VoiceProcess(9, 77);
            VoiceChatUtl.socketClient = new SocketClient("127.0.0.1", server.Port);
            VoiceChatUtl.VoiceProcess(9, 77);
            Run(() => server.frames.Count == 2);
            int total = BitConverter.ToInt32(server.frames[0], Header + 12);
            // The encoded recording must need exactly two 4000-byte slots.
            Assert.InRange(total, 4001, 8000);
            for (int i = 0; i < 2; i++)
            {
                byte[] f = server.frames[i];
                Assert.Equal(Header + 4024, f.Length);
                Assert.Equal(4, f[0]);
                Assert.Equal(77, BitConverter.ToInt32(f, 1));
                Assert.Equal(0x27A3, BitConverter.ToUInt16(f, 9));
                int[] fields = Enumerable.Range(0, 5).Select(n => BitConverter.ToInt32(f, Header + n * 4)).ToArray();
                // User 9, two packets, 1-based index, total encoded bytes and the 3-second length.
                Assert.Equal(new[] { 9, 2, i + 1, total, 3 }, fields);
                // The first packet is full; the second holds the rest, for example 4000 and 1500
                // when total is 5500.
                Assert.Equal(i == 0 ? 4000 : total - 4000, BitConverter.ToInt32(f, Header + 4020));
                VoiceChatUtl.RevClipData(f.Skip(Header).ToArray());
            }
            Frames(2);
            Assert.True(Logged("Game.PlayReceivedChatData(9, 3)"));
            float[] played = Samples(AudioSource.played.Single());
            // 3 seconds × 8000 samples.
            Assert.Equal(24000, played.Length);
            Assert.InRange(Energy(played.Take(20000).ToArray()), 0.15, 0.6);

            Assert.Equal(4, VoiceChatUtl.PlayLastVoiceClip(9));
            // User 10 has no kept clip, and user 9 gives -1 once its clip is removed.
            Assert.Equal(-1, VoiceChatUtl.PlayLastVoiceClip(10));
            Assert.True(VoiceChatUtl.RemoveUserLastClip(9));
            Assert.Equal(-1, VoiceChatUtl.PlayLastVoiceClip(9));
        }
    }

    static byte[] Packet(int num, int index, int total, int dataLength, byte[] data = null)
    {
        // Layout: ints at 0 (user), 4 (packet count), 8 (index), 12 (total), 16 (seconds), data
        // from 20 and the chunk length at 4020.
        var packet = new byte[4024];
        data?.CopyTo(packet, 20);
        foreach (var (offset, value) in new[] { (0, 9), (4, num), (8, index), (12, total), (16, 1), (4020, dataLength) })
        {
            BitConverter.GetBytes(value).CopyTo(packet, offset);
        }
        return packet;
    }

    /// <summary>One packet holding the first second of the tone, Speex-encoded.</summary>
    static byte[] OneSecondPacket()
    {
        byte[] speex = SpeexInterface.SpeexEncode(Microphone.samples.Take(8000).ToArray());
        return Packet(1, 1, speex.Length, speex.Length, speex);
    }

    [Fact]
    public void BadPacketsAreDropped()
    {
        VoiceChatUtl.RevClipData(new byte[100]);
        // A chunk length of 5000 cannot fit the 4000-byte data area.
        VoiceChatUtl.RevClipData(Packet(1, 1, 100, 5000));
        VoiceChatUtl.RevClipData(Packet(1, 1, 5000, 100));
        VoiceChatUtl.RevClipData(Packet(1, 1, 0, 0));
        VoiceChatUtl.RevClipData(OneSecondPacket());
        // Only the last, well-formed packet yields a clip: 8000 samples, one second.
        Frames(6);
        Assert.True(Logged("CollectClipData packet too short"));
        Assert.True(Logged("CollectClipData data length Error"));
        Assert.True(Logged("CollectClipData total length Error"));
        Assert.True(Logged("Length of created clip must be larger than 0"));
        Assert.Equal(8000, AudioSource.played.Single().samples);
    }

    [Fact]
    public void OnePacketTheDebugPairAndTheCurrentRecordingPlay()
    {
        Record();
        VoiceChatUtl.PlayClipData(OneSecondPacket());
        VoiceChatUtl.SaveData2Local();
        Assert.True(File.Exists(Application.persistentDataPath + "/AssetsFiles/soundfile.wav"));
        // Plays the WAV written by SaveData2Local, so played holds the packet clip, the local file
        // and then the current recording.
        VoiceChatUtl.PlayLocalClipData();
        var source = new GameObject("Speaker").AddComponent<AudioSource>();
        GameObject.Find("QPWX").GetComponent<VoiceChatUtl>().PlayCurRecord(source);
        Assert.Equal(3, AudioSource.played.Count);
        Assert.InRange(Energy(Samples(AudioSource.played[1]).Take(20000).ToArray()), 0.15, 0.6);
        Assert.Same(VoiceChatUtl.clip, AudioSource.played[2]);
    }
}
