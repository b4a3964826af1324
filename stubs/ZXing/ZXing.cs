// Replacement for ZXing's Unity build: BarcodeWriter and BarcodeReader over Color32 pixels, on ZXing.Net.
using UnityEngine;
using ZXing.Common;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriterGeneric
    {
        /// <summary>Black modules on white, one pixel per matrix cell, row by row.</summary>
        public new Color32[] Write(string contents)
        {
            BitMatrix matrix = Encode(contents);
            var pixels = new Color32[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    byte v = matrix[x, y] ? (byte)0 : (byte)255;
                    pixels[y * matrix.Width + x] = new Color32(v, v, v, 255);
                }
            }
            return pixels;
        }
    }

    public class BarcodeReader : BarcodeReaderGeneric
    {
        public Result Decode(Color32[] colors, int width, int height)
        {
            var rgba = new byte[colors.Length * 4];
            for (int i = 0; i < colors.Length; i++)
            {
                rgba[i * 4] = colors[i].r;
                rgba[i * 4 + 1] = colors[i].g;
                rgba[i * 4 + 2] = colors[i].b;
                rgba[i * 4 + 3] = colors[i].a;
            }
            return Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}
