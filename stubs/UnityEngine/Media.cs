// Stand-in for the Unity engine (UnityEngine): textures, sound and the devices. The devices are
// settings of the host: the microphone hears `samples`, the camera sees `picture`,
// the speaker keeps what was played, and the screen (nothing is rendered) reads back blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
    }

    public class Texture2D : Texture
    {
        readonly int w, h;
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        /// <summary>
        /// format and mipChain are not kept, so pixels are always Color32; Unity's texture takes
        /// the format asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        public override int width { get { return w; } }
        public override int height { get { return h; } }

        internal static Texture2D FromPng(byte[] png)
        {
            var image = ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var tex = new Texture2D(image.Width, image.Height);
            for (int i = 0; i < tex.pixels.Length; i++)
            {
                tex.pixels[i] = new Color32(image.Data[i * 4], image.Data[i * 4 + 1], image.Data[i * 4 + 2], image.Data[i * 4 + 3]);
            }
            return tex;
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }

        /// <summary>
        /// Does nothing here; Unity uploads the set pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>Reads the screen, which stays blank (black) as nothing is rendered.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height && destY + y < h; y++)
            {
                for (int x = 0; x < (int)source.width && destX + x < w; x++)
                {
                    pixels[(destY + y) * w + destX + x] = new Color32(0, 0, 0, 255);
                }
            }
        }

        public byte[] EncodeToJPG(int quality)
        {
            var rgba = pixels.SelectMany(p => new[] { p.r, p.g, p.b, p.a }).ToArray();
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // rect and pivot are dropped, so the sprite is the whole texture; Unity's sprite uses
            // that area and pivot.
            return new Sprite { texture = texture };
        }
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        float[] data;
        public int samples { get { return data.Length / channels; } }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip { name = name, data = new float[lengthSamples * channels], channels = channels, frequency = frequency };
        }

        public bool GetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(data, offsetSamples, buffer, 0, Math.Min(buffer.Length, data.Length - offsetSamples));
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(buffer, 0, data, offsetSamples, Math.Min(buffer.Length, data.Length - offsetSamples));
            return true;
        }
    }

    /// <summary>The speaker: every clip played is kept in `played`.</summary>
    public class AudioSource : Behaviour
    {
        public static readonly List<AudioClip> played = new List<AudioClip>();
        public AudioClip clip;
        public bool mute;

        public void Play() { if (!mute) played.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { played.Add(clip); }
    }

    /// <summary>One device; it hears `samples`, at the frequency asked.</summary>
    public static class Microphone
    {
        public static string[] devices = { "Microphone" };
        public static float[] samples = new float[0];
        static AudioClip recording;
        static float startedAt;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            startedAt = Time.time;
            return recording;
        }

        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            // Stops at the clip's end whatever loop was; Unity's position wraps to 0 when loop is
            // true.
            return Math.Min((int)((Time.time - startedAt) * recording.frequency), recording.samples);
        }

        public static bool IsRecording(string deviceName)
        {
            return recording != null && GetPosition(deviceName) < recording.samples;
        }

        public static void End(string deviceName)
        {
            if (recording == null) return;
            // The clip gets data only here, the first GetPosition values of samples; Unity's clip
            // fills as it records.
            recording.SetData(samples.Take(GetPosition(deviceName)).ToArray(), 0);
            recording = null;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    /// <summary>One camera; its frames are `picture`; `on` while a texture plays it.</summary>
    public class WebCamTexture : Texture
    {
        public static Texture2D picture = new Texture2D(64, 64);
        public static bool on { get; private set; }

        /// <summary>
        /// The device name, size and rate asked are ignored; width and height are those of picture.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
        }

        public static WebCamDevice[] devices { get { return new[] { new WebCamDevice { name = "Camera" } }; } }
        public override int width { get { return picture.width; } }
        public override int height { get { return picture.height; } }
        public void Play() { on = true; }
        public void Stop() { on = false; }
        public Color32[] GetPixels32() { return picture.GetPixels32(); }
    }

    public static class GUI
    {
        /// <summary>Nothing is rendered.</summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }
    }

    public class Animator : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Starts true and changes only when set; Unity's isVisible is read-only and follows
        /// whether a camera renders the object.
        /// </summary>
        public bool isVisible = true;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public int vertexCount { get { return vertices.Length; } }
    }
}
