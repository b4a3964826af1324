/*
 * Drives the UI helper components through Engine frames, with Screen and Input values set by each
 * test. It covers HUIDebug's log overlay and stats line, HUIDragPanel's clamped dragging,
 * ConstrainedCamera's following, ScreenScaleFactor, UpdateContentPositionReset's pivot, and
 * ToggleEventListener's calls into Lua. Make builds a GameObject with a RectTransform and the
 * requested component, parented when a parent is given.
 */
using System.Linq;
using LuaFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UITests : GameTest
{
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(T));
        if (parent != null) go.transform.SetParent(parent);
        return go.GetComponent<T>();
    }

    [Fact]
    public void DebugOverlay()
    {
        var panel = new GameObject("Panel").transform;
        var hud = new GameObject("Debug").AddComponent<HUIDebug>();
        hud.showText = new GameObject("Lines").transform;
        hud.showText.SetParent(panel);
        hud.TextItem = Make<Text>("Item");
        hud.TextItem.gameObject.SetActive(false);
        hud.DropText = Make<Dropdown>("Limit");
        hud.DropText.captionText = Make<Text>("Caption");
        hud.DropText.captionText.text = "12";
        hud.fpsText = Make<Text>("Fps");
        Debug.Log("one");
        Debug.LogWarning("warned");
        Debug.LogError("two");
        Engine.Frame();
        Engine.Frame();
        // The warning is not listed. Logs and errors appear, each prefixed with its type and a
        // tab, and two frames at the engine's 60 per second give 60.00FPS.
        Assert.Equal(new[] { "<LOG> \t one", "<ERROR> \t two" }, hud.showText.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.Equal("60.00FPS", hud.fpsText.text);

        for (int i = 0; i < 11; i++) Debug.Log("line " + i);
        for (int i = 0; i < 11; i++) Engine.Frame();
        Assert.Equal(3, hud.showText.childCount);
        Assert.Equal("<LOG> \t line 8", hud.showText.GetChild(0).GetComponent<Text>().text);
        hud.CleanStr();
        Assert.Equal(0, hud.showText.childCount);
        Debug.Log("pooled");
        Engine.Frame();
        Assert.Equal(13, panel.childCount);

        hud.Showstacktrace = true;
        Debug.Log("traced");
        Engine.Frame();
        // With Showstacktrace on, the line includes the stack, which names this test method.
        Assert.Contains("DebugOverlay", hud.showText.GetChild(1).GetComponent<Text>().text);

        var skinned = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        // 12500 vertices and 3000 triangle indices are expected to show as verts:12.5 and tris:1,
        // which is 12500/1000 and 3000/3/1000. The hidden renderer adds nothing.
        skinned.sharedMesh = new Mesh { vertices = new Vector3[12500], triangles = new int[3000] };
        skinned.bones = new Transform[2];
        var hidden = new GameObject("Hidden").AddComponent<SkinnedMeshRenderer>();
        hidden.isVisible = false;
        var toggle = Make<Toggle>("More");
        toggle.isOn = true;
        hud.SetShowFPS(toggle);
        // The toggle turns the stats line on, and filling it may take up to five seconds of
        // frames.
        Engine.RunUntil(() => hud.fpsText.text.Contains("verts"), 5);
        Assert.StartsWith("verts:12.5  tris:1  bones:2\n", hud.fpsText.text);
        // Two MB figures come before the frame rate on the last line.
        Assert.Matches(@"\n\d+MB/\d+MB\n60.00FPS$", hud.fpsText.text);

        hud.gameObject.SetActive(false);
        Debug.Log("unseen");
        Engine.Frame();
        // While its GameObject is inactive, the overlay adds no lines for new messages.
        Assert.DoesNotContain(hud.showText.GetComponentsInChildren<Text>(), t => t.text.Contains("unseen"));
    }

    [Fact]
    public void DragPanelFollowsThePointerWithinItsLimit()
    {
        var drag = new GameObject("Drag").AddComponent<HUIDragPanel>();
        drag.DragObj = Make<RectTransform>("Panel");
        Screen.width = 1000;
        Screen.height = 500;
        Input.mousePosition = new Vector3(500, 125);
        // Without a LimitRect, dragging does not move the panel.
        drag.OnDrag(new PointerEventData());
        Assert.Equal(0, drag.DragObj.anchoredPosition.x);
        drag.LimitRect = Make<RectTransform>("Limit");
        drag.LimitRect.sizeDelta = new Vector2(800, 400);
        drag.OnDrag(new PointerEventData());
        // The pointer at (500,125) on a 1000x500 screen with an 800x400 limit lands at (400,100):
        // 500*800/1000 and 125*400/500.
        Assert.Equal((400f, 100f), (drag.DragObj.anchoredPosition.x, drag.DragObj.anchoredPosition.y));
        Input.mousePosition = new Vector3(1500, -50);
        drag.OnDrag(new PointerEventData());
        // (1500,-50) scales to (1200,-40) and is clamped to 0..800 and 0..400, giving (800,0).
        Assert.Equal((800f, 0f), (drag.DragObj.anchoredPosition.x, drag.DragObj.anchoredPosition.y));
    }

    [Fact]
    public void CameraFollowsTheTargetWithinItsBounds()
    {
        var cam = new GameObject("Camera").AddComponent<ConstrainedCamera>();
        cam.target = new GameObject("Target").transform;
        cam.target.position = new Vector3(10, 0, 0);
        cam.offset = new Vector3(0, 5, -10);
        cam.min = new Vector3(-5, -5, -20);
        cam.max = new Vector3(5, 5, 0);
        Engine.Frame();
        var p = cam.transform.position;
        // Target plus offset is (10,5,-10), which clamps to (5,5,-10). After one frame the camera
        // has moved from the origin by 5/60 of that distance.
        Assert.Equal(5 * 5f / 60, p.x, 4);
        Assert.Equal(5 * 5f / 60, p.y, 4);
        Assert.Equal(-10 * 5f / 60, p.z, 4);
    }

    [Fact]
    public void ScreenScaleFollowsTheScreen()
    {
        Screen.width = 1536;
        Screen.height = 2048;
        var scaled = new GameObject("Root").AddComponent<ScreenScaleFactor>().transform;
        Engine.Frame();
        // The expected values equal the screen's height over width set against 1136/640, larger
        // over smaller: 1.775/1.3333 is 1.33125, 2.1667/1.775 is about 1.2207, and 1136/640 itself
        // gives 1.
        Assert.Equal(1.33125, scaled.localScale.x, 4);
        Screen.width = 1080;
        Screen.height = 2340;
        Engine.Frame();
        Assert.Equal(1.2207, scaled.localScale.x, 4);
        Screen.width = 640;
        Screen.height = 1136;
        Engine.Frame();
        Assert.Equal(1, scaled.localScale.x);
    }

    [Fact]
    public void ContentPivotDependsOnItsHeight()
    {
        var viewport = Make<RectTransform>("Viewport");
        viewport.sizeDelta = new Vector2(100, 200);
        var content = Make<RectTransform>("Content", viewport);
        content.gameObject.AddComponent<UpdateContentPositionReset>();
        content.sizeDelta = new Vector2(100, 300);
        Engine.Frame();
        // Content taller than its viewport (300 against 200) is pivoted at the top, and shorter
        // content (150) at the center.
        Assert.Equal((0.5f, 1f), (content.pivot.x, content.pivot.y));
        content.sizeDelta = new Vector2(100, 150);
        Engine.Frame();
        Assert.Equal((0.5f, 0.5f), (content.pivot.x, content.pivot.y));
    }

    [Fact]
    public void ToggleChangesReachLuaWhileEnabled()
    {
        StartLua();
        LuaManager.inst.lua.DoString("function OnToggle(go, on) print('toggle: ' .. tostring(go) .. ' ' .. tostring(on)) end");
        var toggle = Make<Toggle>("Sound");
        var listener = toggle.gameObject.AddComponent<ToggleEventListener>();
        listener.OnValueChange = LuaManager.inst.lua.GetFunction("OnToggle");
        toggle.isOn = true;
        // Lua receives the toggle's GameObject and the new value.
        Assert.True(Logged("toggle: Sound (UnityEngine.GameObject) true"));
        listener.gameObject.SetActive(false);
        toggle.isOn = false;
        listener.gameObject.SetActive(true);
        toggle.isOn = true;
        // The change made while the listener was inactive is not forwarded, so only two of the
        // three changes reach Lua.
        Assert.Equal(2, Count("toggle:"));
    }
}
