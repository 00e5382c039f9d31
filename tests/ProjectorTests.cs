/*
 * Drives the projector calibrator with held keys. On ManipulatorController, M cycles modes, arrows
 * move the selected plane point or camera offset, R resets the current value and Ctrl+L moves on
 * to another scene. Calibrator builds the scene by hand with two cameras and one ProjectorPlane
 * for each. Hold presses several keys together for a number of frames. Several tests check what
 * reached Settings.xml by reloading the file or rebuilding the scene after Engine.Reset. The
 * Faders test checks the bar widths on a 1000 x 500 canvas against the W slider and the stored
 * centre.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMLSystem.Settings;
using Xunit;

// Issue 9: projector calibration (ManipulatorController, ProjectorPlane, Manipulator, CamerasController) and Faders.
public class ProjectorTests : EngineTest
{
    // The calibrator scene: two projector cameras under a CamerasController, a plane per camera.
    static ManipulatorController Calibrator(bool enable = true)
    {
        var camL = new GameObject("CameraLeft", typeof(Camera)).GetComponent<Camera>();
        var camR = new GameObject("CameraRight", typeof(Camera)).GetComponent<Camera>();
        camR.transform.position = new Vector3(20f, 0f, 0f);
        var cams = new GameObject("Cameras", typeof(CamerasController)).GetComponent<CamerasController>();
        cams.cameras = new[] { camL, camR };
        var mc = new GameObject("Calibrator", typeof(ManipulatorController)).GetComponent<ManipulatorController>();
        // When false, the calibrator hides the manipulators and Ctrl+L only loads scene one.
        mc.IsEnableManipulator = enable;
        mc.camsController = cams;
        mc.planeControllerLeft = Plane("PlaneLeft", camL);
        mc.planeControllerRight = Plane("PlaneRight", camR);
        return mc;
    }

    static ProjectorPlane Plane(string name, Camera cam)
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        var p = go.AddComponent<ProjectorPlane>();
        p.planeGO = go;
        p.cam1 = cam;
        p.ResetOnStart = false;
        p.AutoSnapToCameras = false;
        return p;
    }

    static void Press(params KeyCode[] keys) => Hold(1, keys);

    /// <summary>
    /// All keys go down together, stay down for the given number of frames and are released without
    /// a further frame, so a following Press starts on the next frame.
    /// </summary>
    static void Hold(int frames, params KeyCode[] keys)
    {
        foreach (var k in keys)
            Engine.SetKey(k, true);
        Frames(frames);
        foreach (var k in keys)
            Engine.SetKey(k, false);
    }

    /// <summary>
    /// Vectors within 1e-3 of each other pass; on failure the message shows both values.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

    /// <summary>
    /// Precision 3 compares the two floats rounded to three decimal places.
    /// </summary>
    static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);

    [Fact]
    public void MovedPointReshapesThePlaneIsStoredAndTheNextSceneReadsItBack()
    {
        // Calibrator is the only scene listed for the Ctrl+L below.
        Engine.SceneNames.Clear();
        Engine.SceneNames.Add("Calibrator");
        var mc = Calibrator();
        var left = mc.planeControllerLeft;
        int meshes = 0;
        // Counts mesh rebuilds so the test can show that the move rebuilt the mesh.
        left.OnMeshComplete.AddListener(() => meshes++);
        Frames(2);
        // Two M presses reach point mode; Shift+Right then selects point [1,0] of the left plane,
        // as the GUI line shows.
        Press(KeyCode.M);
        Press(KeyCode.M);
        Press(KeyCode.LeftShift, KeyCode.RightArrow);
        Assert.Contains("Current Mode [Point] - PLANELEFTP[1,0]", Engine.GuiTexts);
        int before = meshes;
        // A held arrow moves a point 0.02 per frame: 25 frames of Left give -0.5 in x.
        Vector3 moved = left.points_manipulator[1, 0].position + new Vector3(-0.5f, 0f, 0f);
        Hold(25, KeyCode.LeftArrow);
        Frames(2);

        Assert.True(meshes > before);
        Assert.Contains(left.GetMesh.vertices, v => (v - moved).magnitude < 1e-3f);
        // The point is saved under ProjectorSetting with a key made of the plane name and the
        // point indices.
        Near(moved, XMLSettings.GetValue<Vector3>("ProjectorSetting", "PlaneLeftp[1,0]"));

        ManipulatorController next = null;
        // Settings.xml is reloaded from disk before the new calibrator is built, so the point it
        // shows must have been written to the file.
        Action<Scene, LoadSceneMode> build = (s, m) =>
        {
            XMLSettings.ReloadXML("Settings.xml");
            next = Calibrator();
        };
        SceneManager.sceneLoaded += build;
        try
        {
            Hold(1, KeyCode.LeftControl, KeyCode.L);
        }
        finally
        {
            // Unhooked at once, so later scene loads in this run do not build more calibrators.
            SceneManager.sceneLoaded -= build;
        }
        Frames(1);
        // One frame later the old calibrator is destroyed and the new left plane holds the moved
        // point.
        Assert.True(mc == null);
        Near(moved, next.planeControllerLeft.points_manipulator[1, 0].position);
    }

    [Fact]
    public void CameraOffsetAndBlendChangesAreStoredAndComeBackOnARussianLanguageMachine()
    {
        // ManipulatorController stores the blend values in the machine's number format: "514,00000".
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
        var mc = Calibrator();
        Frames(1);
        // Three M presses reach camera offset mode. Ten frames of Right give x_offset 0.2 at 0.02
        // a frame, and R sets it back to 0.
        for (int i = 0; i < 3; i++)
            Press(KeyCode.M);
        Hold(10, KeyCode.RightArrow);
        Near(0.2f, mc.camsController.x_offset);
        Press(KeyCode.R);
        Near(0f, mc.camsController.x_offset);
        Hold(10, KeyCode.UpArrow);
        // The keys from here on are expected to leave toggleFade false and, after the reload, the
        // fade offsets at 514 on the right and 512 on the left.
        Press(KeyCode.F);
        Press(KeyCode.M);
        Press(KeyCode.M);
        Press(KeyCode.Alpha2);
        Hold(10, KeyCode.RightControl, KeyCode.RightArrow);

        // The scene is cleared and the settings are reread from the file, so the values below must
        // have been saved in ru-RU number format and parsed back.
        Engine.Reset();
        XMLSettings.ReloadXML("Settings.xml");
        mc = Calibrator();
        Frames(1);
        Near(0.2f, mc.camsController.y_offset);
        // The y offset is applied to the first camera's position as well.
        Near(0.2f, mc.camsController.cameras[0].transform.position.y);
        Assert.False(mc.camsController.toggleFade);
        Near(514f, mc.offset_fade_right);
        Near(512f, mc.offset_fade_left);
    }

    [Fact]
    public void ArrowsSelectTheRightPlaneAndResetPutsItsPointsBackOnTheCameraCorners()
    {
        var mc = Calibrator();
        var right = mc.planeControllerRight;
        Frames(1);
        // One M press reaches plane choice, where Right picks the right plane: its manipulators
        // show and the left plane's hide.
        Press(KeyCode.M);
        Press(KeyCode.RightArrow);
        Assert.True(right.points_manipulator[0, 0].gameObject.activeSelf);
        Assert.False(mc.planeControllerLeft.points_manipulator[0, 0].gameObject.activeSelf);

        Press(KeyCode.M);
        // Another M returns to points, then RightShift+Down selects point [0,1] of the right
        // plane.
        Press(KeyCode.RightShift, KeyCode.DownArrow);
        var point = right.points_manipulator[0, 1];
        Assert.True(point.GetComponent<Manipulator>().isSelected);
        Vector3 corner = point.position;
        // Five frames of Up raise it 0.1.
        Hold(5, KeyCode.UpArrow);
        Near(corner + new Vector3(0f, 0.1f, 0f), point.position);
        Press(KeyCode.R);
        // R puts it back at screen corner (0, 0) of its camera, at the plane's DistanceFromCamera.
        Near(right.cam1.ScreenToWorldPoint(new Vector3(0f, 0f, right.DistanceFromCamera)), point.position);
    }

    [Fact]
    public void PointOfTheLeftPlaneMovedAfterSelectingTheRightPlaneIsStoredWithTheLeftPlane()
    {
        var mc = Calibrator();
        Frames(1);
        // Point [1,0] of the left plane is selected before the right plane is chosen; moving it
        // afterwards must still save under the left plane's key.
        var point = mc.planeControllerLeft.points_manipulator[1, 0];
        Press(KeyCode.M);
        Press(KeyCode.M);
        Press(KeyCode.LeftShift, KeyCode.RightArrow);
        // Round the modes to the plane choice, take the right plane, back to points.
        for (int i = 0; i < 6; i++)
            Press(KeyCode.M);
        Press(KeyCode.RightArrow);
        Press(KeyCode.M);
        Vector3 moved = point.position + new Vector3(-0.1f, 0f, 0f);
        // Five frames of Left move the point -0.1 in x.
        Hold(5, KeyCode.LeftArrow);
        Near(moved, point.position);
        Near(moved, XMLSettings.GetValue<Vector3>("ProjectorSetting", "PlaneLeftp[1,0]"));
    }

    [Fact]
    public void DisabledManipulatorOnlyLoadsSceneOne()
    {
        Engine.SceneNames.Clear();
        // Menu is second in the list, the scene Ctrl+L loads when the manipulator is disabled.
        Engine.SceneNames.AddRange(new[] { "Calibrator", "Menu" });
        try
        {
            var mc = Calibrator(enable: false);
            Frames(1);
            // The disabled calibrator turns off the static IsShowManip, which is set back to true
            // afterwards for other tests.
            Assert.False(Manipulator.IsShowManip);
            Hold(1, KeyCode.LeftControl, KeyCode.L);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }
        finally
        {
            Manipulator.IsShowManip = true;
        }
    }

    // Canvas 1000x500 > Faders with the four bars, the centred container and the setup sliders.
    static Faders BuildFaders()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1000f, 500f);
        var go = new GameObject("Faders", typeof(RectTransform));
        go.transform.SetParent(canvas.transform);
        foreach (var n in new[] { "fade_container", "new_l_fade", "new_r_fade", "new_T_fade", "new_B_fade", "Setup" })
            new GameObject(n, typeof(RectTransform)).transform.SetParent(go.transform);
        foreach (var n in new[] { "Slider_W", "Slider_H", "Slider_X", "Slider_Y" })
            new GameObject(n, typeof(RectTransform), typeof(Slider)).transform.SetParent(go.transform.Find("Setup"));
        return go.AddComponent<Faders>();
    }

    static float Width(Faders f, string bar) => ((RectTransform)f.transform.Find(bar)).sizeDelta.x;

    [Fact]
    public void FaderBarsFollowTheSlidersAndTheStoredCentre()
    {
        // Set before the Faders are built, so the first frame reads these values.
        XMLSettings.SetValue("FADER", "slider_W", 0.5f);
        XMLSettings.SetValue("FADER", "Center", new Vector2(50f, 0f));
        var f = BuildFaders();
        Frames(1);
        Assert.True(f.IsInit);
        // W 0.5 of the 1000 width gives a 500 container. The other 500 splits 250 to each side,
        // and centre x 50 shifts the split: left 300, right 200.
        Assert.Equal(500f, f.Container.sizeDelta.x);
        Assert.Equal(300f, Width(f, "new_l_fade"));
        Assert.Equal(200f, Width(f, "new_r_fade"));

        var slider = f.transform.Find("Setup/Slider_W").GetComponent<Slider>();
        // At 0.8 the container is 800, leaving 100 a side; the centre shift then gives left 150
        // and right 50.
        slider.value = 0.8f;
        Frames(1);
        Near(150f, Width(f, "new_l_fade"));
        Near(50f, Width(f, "new_r_fade"));
        // Moving the slider alone writes nothing to the file: the reloaded value is not 0.8.
        XMLSettings.ReloadXML("Settings.xml");
        Assert.NotEqual(0.8f, XMLSettings.GetValue<float>("FADER", "slider_W"));

        f = BuildFaders();
        // HideSetup saves the setup: Slider_X 0.5 comes back from the file as centre (250, 0), and
        // the Setup panel is hidden.
        f.transform.Find("Setup/Slider_X").GetComponent<Slider>().value = 0.5f;
        f.HideSetup();
        XMLSettings.ReloadXML("Settings.xml");
        Assert.Equal(new Vector2(250f, 0f), XMLSettings.GetValue<Vector2>("FADER", "Center"));
        Assert.False(f.transform.Find("Setup").gameObject.activeSelf);
    }
}
