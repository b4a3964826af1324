/*
 * Renders a string as a QR code into a 256×256 texture and wraps it in a Sprite with a centered
 * pivot. The public method owns the texture and hands pixel generation to a ZXing BarcodeWriter
 * that is sized to match it.
 */
using UnityEngine;
using ZXing;


/// <summary>
///  根据字符串生成二维码
/// </summary>
public class CreateQRCode
{
    //qrCodeStr为要生成二维码的字符串
    static public Sprite createQRCode(string qrCodeStr)
    {
        Debug.LogError("---------------qrCodeStr:" + qrCodeStr);
        Texture2D encoded = new Texture2D(256, 256);

        // With null input no QR pixels are written, but a full-size sprite is still returned.
        if (qrCodeStr != null)
        {
            // SetPixels32 needs one Color32 per texel, so the writer must return width × height
            // entries (65,536 here).
            var color32 = Encode(qrCodeStr, encoded.width, encoded.height);
            encoded.SetPixels32(color32);
            encoded.Apply();
        }
        return Sprite.Create(encoded, new Rect(0, 0, encoded.width, encoded.height), new Vector2(0.5f, 0.5f));
    }

    private static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new ZXing.QrCode.QrCodeEncodingOptions
            {
                Height = height,
                Width = width,
                Margin = 1
            }
        };
        return writer.Write(textForEncoding);
    }
}
