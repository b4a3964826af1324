/*
 * Checks QR codes in both directions: a sprite from CreateQRCode must decode back to its text with
 * ZXing, and ScannerQRCode must switch the webcam with its GameObject and pass one decoded text to
 * its Lua callback.
 */
using System.Linq;
using LuaFramework;
using UnityEngine;
using Xunit;
using ZXing;

public class QRCodeTests : GameTest
{
    [Fact]
    public void CreatedCodesDecodeBackToTheirText()
    {
        Sprite sprite = CreateQRCode.createQRCode("https://game.example/room/42");
        Color32[] pixels = sprite.texture.GetPixels32();
        Assert.Equal((256, 256), (sprite.texture.width, sprite.texture.height));
        // ZXing's RGBA32 source expects four bytes per pixel, so each Color32 is flattened into r,
        // g, b, a.
        var rgba = pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
        var result = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(rgba, 256, 256, RGBLuminanceSource.BitmapFormat.RGBA32));
        Assert.Equal("https://game.example/room/42", result.Text);

        // A null text gives a blank 256x256 texture.
        Assert.Equal(new Texture2D(256, 256).GetPixels32(), CreateQRCode.createQRCode(null).texture.GetPixels32());
    }

    [Fact]
    public void TheScannerCallsLuaOnceWithTheCodeItSees()
    {
        StartLua();
        LuaManager.inst.lua.DoString("function OnScan(text) print('scanned: ' .. text) end");
        ScannerQRCode.SetLuaCallback(LuaManager.inst.lua.GetFunction("OnScan"));
        WebCamTexture.picture = new Texture2D(64, 64);
        var scanner = new GameObject("Scanner", typeof(ScannerQRCode));
        // Half a second of frames on a picture with no code must not reach Lua.
        Engine.RunUntil(() => false, 0.5f);
        Assert.False(Logged("scanned:"));
        Assert.True(WebCamTexture.on);
        scanner.SetActive(false);
        Assert.False(WebCamTexture.on);
        scanner.SetActive(true);
        Assert.True(WebCamTexture.on);

        WebCamTexture.picture = CreateQRCode.createQRCode("room 42").texture;
        Run(() => Logged("scanned: room 42"));
        Engine.RunUntil(() => false, 0.5f);
        // After the first read the scanner stops the camera, so more frames bring no second
        // callback.
        Assert.Equal(1, Count("scanned:"));
        Assert.False(WebCamTexture.on);
    }
}
