using UnityEngine;

public class XcodeSDKManager : MonoBehaviour {

    //define callback function
    public string callback = "GameManager";
    // Use this for initialization
    void Awake () {
        // Created in Awake so the instance exists before any Start reads it. The callback name
        // goes to the native init.
        XcodeSDK.Instance = new XcodeSDK();
        XcodeSDK.Instance.Init(callback);
    }

    //define handle function.
    void GetUserDataCallBack(string data)
    {
        Debug.Log("Get Data=" + data);
    }
}
