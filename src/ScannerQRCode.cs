/*
 * Shows the first camera's live image centered on screen through OnGUI and decodes the current
 * frame with ZXing about every half second. The first QR code found stops the camera, and its text
 * goes to a static Lua callback. Start waits for camera permission and sets isScan only once the
 * camera plays, so drawing and scanning wait for it.
 */
using UnityEngine;
using System.Collections;
using ZXing;
using LuaInterface;
/// <summary>
/// 扫描二维码
/// </summary>
public class ScannerQRCode : MonoBehaviour {
    private Color32[] data;
    private bool isScan = false;
    private WebCamTexture webCameraTexture;
    private BarcodeReader barcodeReader;
    private int camW = 480;
    private int camH = 320;
    private float timer = 0;

    /// <summary>
    /// Static, so one callback is shared by all scanners, and it must be set before any code is
    /// decoded.
    /// </summary>
    private static LuaFunction luaCallback = null;
    public static void SetLuaCallback(LuaFunction callback)
    {
        luaCallback = callback;
    }

    IEnumerator Start() {
        barcodeReader = new BarcodeReader();
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (Application.HasUserAuthorization(UserAuthorization.WebCam)) {
            //可使用摄像头列表
            WebCamDevice[] devices = WebCamTexture.devices;
            string devicename = devices[0].name;
            // This requests 320 wide by 480 high; the device may deliver another size, which is
            // why decoding reads the texture's actual width and height.
            webCameraTexture = new WebCamTexture(devicename, camH, camW, 30);
            webCameraTexture.Play();
            isScan = true;
        }
    }

    void OnEnable() {
        if (isScan) webCameraTexture.Play();
    }

    void OnDisable() {
        if (webCameraTexture != null) webCameraTexture.Stop();
    }

    void OnGUI() {
        if (isScan) {
            // OnGUI can run several times per frame, so the timer grows with each GUI event; once
            // it passes 0.5 a scan starts and the timer resets.
            timer = timer + Time.deltaTime;
            if (timer > 0.5) {
                StartCoroutine(ScanQRcode());
                timer = 0;

            }
            GUI.DrawTexture (new Rect(Screen.width / 2 - camW / 2, Screen.height / 2 - camH / 2, camW, camH), webCameraTexture, ScaleMode.ScaleToFit);
        }
    }

    IEnumerator ScanQRcode(){
        data = webCameraTexture.GetPixels32 ();       
        DecodeQR(webCameraTexture.width,webCameraTexture.height);
        yield return new WaitForEndOfFrame();
    }

    void DecodeQR(int width, int height) {
        var result = barcodeReader.Decode(data, width, height);
        if (result != null)
        {
            // Clearing isScan stops both drawing and further scans, and OnEnable will not restart
            // the camera afterwards.
            isScan = false;
            webCameraTexture.Stop();
            luaCallback.Call(result.Text);
        }
    }
}
