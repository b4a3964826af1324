/*
 * Shows an on-screen log console and a frame-rate readout. Unity log messages other than warnings
 * are formatted and queued by the log callback, and Update moves one queued message per frame into
 * a pooled Text under showText. Rows past the dropdown's limit are moved out and deactivated so
 * they can be reused. Update also averages the frame rate over each interval and, when the toggle
 * is on, adds skinned-mesh counts and memory use.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HUIDebug : MonoBehaviour
{
    public float interval = 1;
    public Text TextItem;
    public Dropdown DropText;

    public Transform showText;
    public Text fpsText;

    /// <summary>
    /// Pending messages, filled by HangleLog and drained one per frame in Update, oldest first.
    /// </summary>
    List<string> MesList = new List<string>();

    /// <summary>
    /// Pool of every Text row ever created; rows are never destroyed, only deactivated and reused.
    /// </summary>
    List<Text> TextList = new List<Text>();

    private bool showMore;


    private string logStr = string.Empty;
    public bool Showstacktrace;

    private string fps;
    private string memory;
    private string VT;

    private bool logToFile = true;

    /// <summary>
    /// Frame-rate accumulators: timeleft counts down the interval, accum sums per-frame rates and
    /// frames counts them.
    /// </summary>
    private float timeleft;
    private float accum = 0;
    private float frames = 0;

    private Text myItem;
    #region init

    void Start()
    {

        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
            }
        }
    }

    void OnEnable()
    {
        // Subscribe on enable and unsubscribe on disable so a disabled console stops queueing
        // messages.
        Application.logMessageReceived += HangleLog;

    }
    void OnDisable()
    {
        Application.logMessageReceived -= HangleLog;
    }

    #endregion

    /// <summary>
    /// Warnings are dropped; the stack trace is appended only when Showstacktrace is set, e.g.
    /// Error "boom" becomes "&lt;ERROR&gt; \t boom".
    /// </summary>
    void HangleLog(string logString, string stacktrace, LogType type)
    {
        if (type == LogType.Warning)
            return;
        string s = string.Empty;
        if (Showstacktrace)
            s = stacktrace;
        logStr = string.Format("<{0}> \t {1}{2}", type.ToString().ToUpper(), logString, s);

        MesList.Add(logStr);
    }

    /// <summary>
    /// Reuses an inactive pooled row if one exists (the last one found in the list), otherwise
    /// clones the TextItem template and adds it to the pool.
    /// </summary>
    private Text GetTextItem()
    {
        Text temp = null;
        if (TextList.Count > 0)
        {
            for (int i = 0; i < TextList.Count; i++)
            {
                if (!TextList[i].gameObject.activeInHierarchy)
                    temp = TextList[i];
            }
        }
        if (temp == null)
        {
            temp = (Instantiate(TextItem.gameObject) as GameObject).GetComponent<Text>();
            TextList.Add(temp);
        }
        return temp;



    }
    void Update()
    {

        if (MesList.Count > 0)
        {
            myItem = GetTextItem();
            myItem.transform.SetParent(showText, false);
            myItem.text = MesList[0];
            myItem.gameObject.SetActive(true);
            MesList.RemoveAt(0);
            // The dropdown caption must parse as an integer or int.Parse throws. Past that limit
            // the ten oldest rows, always child 0, go to showText's parent inactive, where
            // GetTextItem can reuse them.
            if (showText.childCount > int.Parse(DropText.captionText.text))
            {
                for (int i = 0; i < 10; i++)
                {
                    Transform temp = showText.GetChild(0);
                    temp.SetParent(showText.parent, false);
                    temp.gameObject.SetActive(false);
                }
            }
        }

        timeleft -= Time.deltaTime;
        // Adds this frame's rate scaled by timeScale; a zero frame time adds nothing. With 60
        // frames of 1/60 s at timeScale 1, accum is 3600 and the average is 60.00FPS.
        accum += Time.deltaTime > 0 ? Time.timeScale / Time.deltaTime : 0;
        ++frames;
        if (timeleft < 0)
        {
            timeleft = interval;
            fps = string.Format("{0}FPS", (accum / frames).ToString("f2"));
            if (showMore)
            {
                VT = GetObjectStats();
                // Allocated memory comes in bytes and is divided by 1048576 into whole MB;
                // systemMemorySize is already in MB.
                memory = string.Format("{0}MB/{1}MB", UnityEngine.Profiler.GetTotalAllocatedMemory() / 1048576, SystemInfo.systemMemorySize);
                fpsText.text = string.Format("{0}\n{1}\n{2}", VT, memory, fps);
            }
            else
            {
                fpsText.text = fps;
            }

            accum = 0;
            frames = 0;
        }
    }




    int tris = 0;
    int verts = 0;
    int bones = 0;
    /// <summary>
    /// Totals only visible skinned meshes; triangle index count divided by 3 gives triangles, and
    /// verts and tris are shown in thousands.
    /// </summary>
    string GetObjectStats()
    {
        tris = verts = bones = 0;
        SkinnedMeshRenderer[] skinned = FindObjectsOfType(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer[];
        foreach (SkinnedMeshRenderer smr in skinned)
        {
            if (smr.isVisible)
            {
                tris += smr.sharedMesh.triangles.Length / 3;
                verts += smr.sharedMesh.vertexCount;
                bones += smr.bones.Length;
            }
        }
        return string.Format("verts:{0}  tris:{1}  bones:{2}", verts / 1000.0f, tris / 1000.0f, bones);

    }





    public void CleanStr()
    {
        // The count is taken first because each reparent shrinks childCount, so the loop always
        // removes child 0.
        int count = showText.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform temp = showText.GetChild(0);
            temp.SetParent(showText.parent, false);
            temp.gameObject.SetActive(false);
        }


    }

    public void SetShowFPS(Toggle T)
    {
        if (T.isOn)
            showMore = true;
        else showMore = false;
    }

    private void WriteToFile(string strs)
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (logToFile)
            {
            }
        }
    }
}
