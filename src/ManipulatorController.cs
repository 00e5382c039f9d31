/*
 * Runs a keyboard-driven calibration screen for two projected planes: moving the warp points of
 * each plane, shifting the camera offset and aspect on a CamerasController, and positioning and
 * fading two edge-blend textures drawn over the screen. Start loads the stored settings through
 * XMLSettings, and every change is written back straight away. Update is a state machine: one key
 * cycles the active mode, and each mode maps the same arrow and plus/minus keys to a different
 * parameter. A Camera.onPostRender hook draws a coloured line grid over a plane mesh.
 * ProjectorCalibratorInput translates logical actions into any of several physical keys.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using XMLSystem.Settings;
using UnityEngine.SceneManagement;

public class ManipulatorController : MonoBehaviour
{
    /// <summary>
    /// When false, Start forces Manipulator.IsShowManip off and skips the render hook, Update only
    /// handles LeftControl+L, and OnGUI skips the window but still draws the fade textures.
    /// </summary>
    public bool IsEnableManipulator = true;

    public ProjectorPlane background;
    public ProjectorPlane planeControllerLeft;
    public ProjectorPlane planeControllerRight;

    public CamerasController camsController;


    /// <summary>
    /// Edge-blend overlays drawn in OnGUI. Offset is a screen x position in pixels, size is the
    /// width in pixels, and alpha is limited to 0..1 only by the CameraFadeAlpha mode. Start loads
    /// these values and Save stores them.
    /// </summary>
    public Texture fadeTex_left;
    public Texture fadeTex_right;
    public float offset_fade_left = 512f;
    public float offset_fade_right = 512f;
    public float fade_size_left = 100;
    public float fade_size_right = 100;
    public float fade_alpha_left = 1;
    public float fade_alpha_right = 1;



    /// <summary>
    /// Stays null until the first Update, which selects the left plane. DrawGrid and the window
    /// read it without a null check.
    /// </summary>
    private ProjectorPlane selectedPlaneController;
    /// <summary>
    /// Point chosen with Shift+arrows in Point mode. It stays null until the selection index first
    /// changes, so before that the move keys do nothing.
    /// </summary>
    private Manipulator selected_manip;

    /// <summary>
    /// Index into points_manipulator as [horizontal, vertical], clamped to the selected plane's
    /// columns and rows. Switching planes does not reset it.
    /// </summary>
    private int selectedManipIndex_horizontal = 0;
    private int selectedManipIndex_vertical = 0;

    private ManipulatorMode curentMode = ManipulatorMode.None;
    private bool showGridLines = true;

    static public bool IsShowGrid = true;



    /// <summary>
    /// The declaration order is the cycle order. The mode key steps to the next value and wraps
    /// from CameraFadeAlpha back to None.
    /// </summary>
    enum ManipulatorMode
    {
        None,
        SelectPlane,
        Point,
        CameraOffset,
        CameraAspect,
        CameraOffsetFade,
        CameraFadeAlpha
    }

    private Material LineMat;
    private Mesh leftMesh;
    private Mesh rightMesh;

    // Use this for initialization
    void Start()
    {
        // Cached so that OnCameraRender and DrawGrid do not look the mesh up every frame.
        // OnCameraRender fetches it again if it is null.
        leftMesh = planeControllerLeft.planeGO.GetComponent<MeshFilter>().sharedMesh;
        rightMesh = planeControllerRight.planeGO.GetComponent<MeshFilter>().sharedMesh;

        LineMat = new Material(Shader.Find("Chuvi/AlphaGrid"));
        LineMat.color = Color.white;


        // Each setting is read with the field's current value as the default. IsShowManip is ANDed
        // with IsEnableManipulator, so a disabled manipulator hides the corners whatever value is
        // stored.
        Manipulator.IsShowManip = IsEnableManipulator && XMLSettings.GetValueWithAdd("ProjectorSetting", "Manipulator.IsShowManip", Manipulator.IsShowManip);
        IsShowGrid = XMLSettings.GetValueWithAdd("ProjectorSetting", "Manipulator.IsShowGrid", IsShowGrid);
        this.offset_fade_left = XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.offset_fade_left", this.offset_fade_left);
        this.fade_size_left = XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.fade_size_left", this.fade_size_left);
        this.fade_alpha_left = XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.fade_alpha_left", this.fade_alpha_left);

        this.offset_fade_right = XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.offset_fade_right", this.offset_fade_right);
        this.fade_size_right = XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.fade_size_right", this.fade_size_right);
        this.fade_alpha_right = XMLSettings.GetValueWithAdd<float>("ProjectorSetting", "camera.fade_alpha_right", this.fade_alpha_right);


        // The background is reset to its default shape, and SaveOnReset: false keeps that reset
        // out of the stored settings.
        if (background != null)
            background.Reset(SaveOnReset: false);

        // Camera.onPostRender is a static event, so OnDestroy unsubscribes. Removing a handler
        // that was never added is a no-op, so the unconditional removal there is harmless.
        if (IsEnableManipulator)
            Camera.onPostRender += OnCameraRender;
    }

    // Update is called once per frame
    void Update()
    {
        // LeftControl+L loads build index 1 when the manipulator is disabled and index 0 when it
        // is enabled, so the two scenes switch back and forth.
        if (!IsEnableManipulator)
        {
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L))
                SceneManager.LoadScene(1);
            return;
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L))
            SceneManager.LoadScene(0);

        // Example: CameraFadeAlpha is 6, 6 + 1 = 7, and Mathf.Repeat(7, 7) = 0, which is None.
        // Because of the else-if chain, only one of mode, grid and corners toggles per frame.
        if (ProjectorCalibratorInput.IsDown(MKeys.changeManipulatorMode))
            curentMode = (ManipulatorMode)Mathf.Repeat(((int)curentMode + 1), Enum.GetNames(typeof(ManipulatorMode)).Length);
        else if (ProjectorCalibratorInput.IsDown(MKeys.showGrid))
        {
            IsShowGrid = !IsShowGrid;
            XMLSettings.SetValue("ProjectorSetting", "Manipulator.IsShowGrid", IsShowGrid);
            XMLSettings.Save();
        }
        else if (ProjectorCalibratorInput.IsDown(MKeys.showCorners))
        {
            Manipulator.IsShowManip = !Manipulator.IsShowManip;
            XMLSettings.SetValue("ProjectorSetting", "Manipulator.IsShowManip", Manipulator.IsShowManip);
            XMLSettings.Save();
        }


        // Applies to both planes, whichever one is selected.
        if (ProjectorCalibratorInput.IsDown(MKeys.toggleTexture))
        {
            planeControllerLeft.ToggleTexture();
            planeControllerRight.ToggleTexture();
        }

        if (selectedPlaneController == null)
        {
            selectedPlaneController = planeControllerLeft;
            planeControllerLeft.ShowManipulators();
            planeControllerRight.ShowManipulators(false);
        }

        // Right arrow selects the right plane and left arrow the left one, and only the selected
        // plane shows its manipulators. The point indices are kept as they are.
        if (curentMode == ManipulatorMode.SelectPlane)
        {
            if (ProjectorCalibratorInput.IsDown(MKeys.offsetRight))
            {
                selectedPlaneController = planeControllerRight;
                planeControllerLeft.ShowManipulators(false);
                planeControllerRight.ShowManipulators();
            }
            else if (ProjectorCalibratorInput.IsDown(MKeys.offsetLeft))
            {
                selectedPlaneController = planeControllerLeft;
                planeControllerLeft.ShowManipulators();
                planeControllerRight.ShowManipulators(false);
            }
        }
        else if (curentMode == ManipulatorMode.Point)
        {
            // R resets the points of both planes, not just the selected one.
            if (ProjectorCalibratorInput.IsDown(MKeys.resetCorners))
            {
                planeControllerLeft.Reset();
                planeControllerRight.Reset();
            }

            // With Shift held, the arrows change which point is selected instead of moving it. Up
            // lowers the vertical index. Example: with 4 columns, index 3 + 1 is clamped back to
            // 3, nothing changes, and no reselection happens.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                int horizontal = selectedManipIndex_horizontal;
                int vertical = selectedManipIndex_vertical;

                if (ProjectorCalibratorInput.IsDown(MKeys.offsetRight))
                    selectedManipIndex_horizontal = Mathf.Clamp(selectedManipIndex_horizontal + 1, 0, selectedPlaneController.Manipulator_columns - 1);
                else if (ProjectorCalibratorInput.IsDown(MKeys.offsetLeft))
                    selectedManipIndex_horizontal = Mathf.Clamp(selectedManipIndex_horizontal - 1, 0, selectedPlaneController.Manipulator_columns - 1);
                else if (ProjectorCalibratorInput.IsDown(MKeys.offsetUp))
                    selectedManipIndex_vertical = Mathf.Clamp(selectedManipIndex_vertical - 1, 0, selectedPlaneController.Manipulator_rows - 1);
                else if (ProjectorCalibratorInput.IsDown(MKeys.offsetDown))
                    selectedManipIndex_vertical = Mathf.Clamp(selectedManipIndex_vertical + 1, 0, selectedPlaneController.Manipulator_rows - 1);

                // The point is only looked up again when an index actually changed. The previous
                // point is deselected first so that only one point is highlighted.
                if (horizontal != selectedManipIndex_horizontal || vertical != selectedManipIndex_vertical)
                {
                    if (selected_manip != null)
                        selected_manip.isSelected = false;


                    Debug.Log("select: " + selectedManipIndex_horizontal + "," + selectedManipIndex_vertical);
                    selected_manip = selectedPlaneController.points_manipulator[selectedManipIndex_horizontal, selectedManipIndex_vertical].GetComponent<Manipulator>();
                    selected_manip.isSelected = true;
                }
            }
            else if (selected_manip != null)
            {
                // Without Shift, the point moves in world space at 1 unit per second, or 0.1 with
                // LeftControl and 2 with RightControl. At 60 fps with LeftControl, that is about
                // 0.0017 units per frame. The else-if chain allows one axis per frame.
                selected_manip.isSelected = true;
                Vector3 pos = selected_manip.transform.position;
                if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetLeft)) pos.x -= Time.deltaTime * Mul(0.1f, 2);
                else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetRight)) pos.x += Time.deltaTime * Mul(0.1f, 2);
                else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetUp)) pos.y += Time.deltaTime * Mul(0.1f, 2);
                else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetDown)) pos.y -= Time.deltaTime * Mul(0.1f, 2);
                selected_manip.transform.position = pos;
                // The plane the point belongs to is saved every frame while in this branch, even
                // when no key moved the point.
                selected_manip.transform.parent.GetComponent<ProjectorPlane>().Save();
            }
        }
        else if (curentMode == ManipulatorMode.CameraOffset)
        {
            // The offsets are captured the first time this mode is entered and never again, so R
            // always restores the values from that first entry.
            if (!is_def_cam_offset)
            {
                is_def_cam_offset = true;
                def_cam_offset_x = camsController.x_offset;
                def_cam_offset_y = camsController.y_offset;
            }

            if (ProjectorCalibratorInput.IsDown(MKeys.resetCorners))
            {
                camsController.x_offset = def_cam_offset_x;
                camsController.y_offset = def_cam_offset_y;
            }

            float move_y = 0f;
            float move_x = 0f;

            // Mul(0.5f) gives a rate of 1 per second, 0.5 with LeftControl and 2 with
            // RightControl. F toggles the fade only on a frame when no move key is held.
            if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetLeft)) move_x = -Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetRight)) move_x = Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetUp)) move_y = Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetDown)) move_y = -Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsDown(MKeys.toggleFade))
            {
                camsController.toggleFade = !camsController.toggleFade;
            }

            camsController.x_offset += move_x;
            camsController.y_offset += move_y;

            // Saved every frame in this mode, whether or not anything changed.
            camsController.Save();
        }
        else if (curentMode == ManipulatorMode.CameraAspect)
        {
            float move = 0;
            // Left and right act while held. Up and down use IsDown, so each press adds only a
            // single frame's deltaTime step.
            if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetLeft) || ProjectorCalibratorInput.IsDown(MKeys.offsetUp)) move = -Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetRight) || ProjectorCalibratorInput.IsDown(MKeys.offsetDown)) move = Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsDown(MKeys.toggleFade))
            {
                camsController.toggleFade = !camsController.toggleFade;
            }

            camsController.aspect += move;
            camsController.Save();
        }
        else if (curentMode == ManipulatorMode.CameraOffsetFade)
        {
            float move = 0;
            // Mul(0.5f, 10) gives 1 pixel per second, 0.5 with LeftControl and 10 with
            // RightControl.
            if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetLeft)) move = -Time.deltaTime * Mul(0.5f, 10);
            else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetRight)) move = Time.deltaTime * Mul(0.5f, 10);
            else if (ProjectorCalibratorInput.IsDown(MKeys.toggleFade))
            {
                camsController.toggleFade = !camsController.toggleFade;
            }


            // Keys 1 and 2 choose the left or right overlay. usetfadeIndex is shared with
            // CameraFadeAlpha mode and the window, so the choice carries across those modes.
            if (Input.GetKey(KeyCode.Alpha1)) usetfadeIndex = 0;
            else if (Input.GetKey(KeyCode.Alpha2)) usetfadeIndex = 1;

            // With Shift the width changes, otherwise the position of the overlay changes.
            if (usetfadeIndex == 0)
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    fade_size_left += move;
                else
                    offset_fade_left += move;
            }
            else
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    fade_size_right += move;
                else
                    offset_fade_right += move;
            }

            // Both this component's fade settings and the camera settings are written every frame
            // in this mode.
            Save();
            camsController.Save();

        }
        else if (curentMode == ManipulatorMode.CameraFadeAlpha)
        {
            float move = 0;
            // The decrease uses offsetDown, which maps to the same keys as fadeAlphaDown. The
            // default rate of 1 per second fades fully in one second, and Clamp01 keeps the result
            // in 0..1.
            if (ProjectorCalibratorInput.IsHoldDown(MKeys.fadeAlphaUp)) move = Time.deltaTime * Mul(0.5f);
            else if (ProjectorCalibratorInput.IsHoldDown(MKeys.offsetDown)) move = -Time.deltaTime * Mul(0.5f);

            if (Input.GetKeyDown(KeyCode.Alpha1)) usetfadeIndex = 0;
            else if (Input.GetKeyDown(KeyCode.Alpha2)) usetfadeIndex = 1;


            if (usetfadeIndex == 0)
                fade_alpha_left = Mathf.Clamp01(fade_alpha_left + move);
            else if (usetfadeIndex == 1)
                fade_alpha_right = Mathf.Clamp01(fade_alpha_right + move);

            Save();
        }
    }


    /// <summary>
    /// Picks a speed multiplier: valMin with LeftControl, valMax with RightControl, otherwise 1.
    /// LeftControl is checked first, so holding both gives valMin.
    /// </summary>
    float Mul(float valMin, float valMax = 2)
    {
        if (Input.GetKey(KeyCode.LeftControl))
            return valMin;

        if (Input.GetKey(KeyCode.RightControl))
            return valMax;

        return 1f;
    }



    /// <summary>
    /// Runs after every camera renders. If the grid is hidden or a resource is missing, it retries
    /// fetching the meshes and draws nothing this time.
    /// </summary>
    void OnCameraRender(Camera current)
    {
        if (!IsShowGrid || LineMat == null || leftMesh == null || rightMesh == null)
        {
            if (leftMesh == null) leftMesh = planeControllerLeft.planeGO.GetComponent<MeshFilter>().sharedMesh;
            if (rightMesh == null) rightMesh = planeControllerRight.planeGO.GetComponent<MeshFilter>().sharedMesh;
            return;
        }

        // Bit test on the layer. Example: layer 9 gives 1 << 9 = 512, and a mask with bit 512
        // clear means this camera skips that plane. A camera that draws both layers gets no grid,
        // and one that skips both gets only the right grid.
        if ((current.cullingMask & (1 << planeControllerRight.planeGO.layer)) == 0)
            DrawGrid(rightMesh, Color.yellow);
        else if ((current.cullingMask & (1 << planeControllerLeft.planeGO.layer)) == 0)
            DrawGrid(leftMesh, new Color(1f, 0.3f, 0.08f));
    }

    /// <summary>
    /// Reads the triangle list in steps of six indices, taking two triangles as one grid square,
    /// and outlines each square with four line segments. Vertices are mesh-local and are shifted
    /// only by the selected plane's position, ignoring rotation and scale, for either mesh.
    /// </summary>
    void DrawGrid(Mesh mesh, Color col)
    {
        LineMat.color = Color.white;
        GL.PushMatrix();
        LineMat.SetPass(0);

        int[] tris = mesh.triangles;
        Vector3[] verts = mesh.vertices;
        Vector3 pos = selectedPlaneController.planeGO.transform.position;
        LineMat.color = col;
        LineMat.SetPass(0);

        if (showGridLines)
        {
            GL.Begin(GL.LINES);

            for (int i = 0; i < tris.Length; i += 6)
            {
                // i / 6 is integer division giving the whole square number. Storing it as a float
                // keeps the lerp factor below from truncating to 0.
                float square = i / 6;
                // square % segmentsX gives the column of the square, so the colour runs from red to
                // green across each row. Example: with segmentsX = 10, square 13 is column 3 and
                // gets a lerp factor of 0.3.
                GL.Color(Color.Lerp(Color.red, Color.green, ((square % selectedPlaneController.segmentsX) / selectedPlaneController.segmentsX)));

                // Points indexes for one grid square
                Vector3 pt1 = verts[tris[i]] + pos;
                Vector3 pt2 = verts[tris[i + 1]] + pos;
                // The fourth corner is taken from the second triangle at offset 4. The outline
                // runs pt1, pt2, pt4, pt3 and back to pt1.
                Vector3 pt3 = verts[tris[i + 4]] + pos;
                Vector3 pt4 = verts[tris[i + 2]] + pos;

                // Draw grid
                GL.Vertex(pt1);
                // In GL.LINES mode each pair of vertices is one segment, so every corner is sent
                // twice.
                GL.Vertex(pt2);

                GL.Vertex(pt2);
                GL.Vertex(pt4);

                GL.Vertex(pt4);
                GL.Vertex(pt3);

                GL.Vertex(pt3);
                GL.Vertex(pt1);
            }
        }

        GL.End();
        // Restores the matrix pushed at the start of DrawGrid.
        GL.PopMatrix();
    }

    /// <summary>
    /// Writes the six fade values as strings with five decimals, so 512 becomes "512.00000", then
    /// saves the file once.
    /// </summary>
    void Save()
    {
        XMLSettings.SetValue("ProjectorSetting", "camera.offset_fade_left", this.offset_fade_left.ToString("F5"));
        XMLSettings.SetValue("ProjectorSetting", "camera.fade_size_left", this.fade_size_left.ToString("F5"));
        XMLSettings.SetValue("ProjectorSetting", "camera.fade_alpha_left", this.fade_alpha_left.ToString("F5"));

        XMLSettings.SetValue("ProjectorSetting", "camera.offset_fade_right", this.offset_fade_right.ToString("F5"));
        XMLSettings.SetValue("ProjectorSetting", "camera.fade_size_right", this.fade_size_right.ToString("F5"));
        XMLSettings.SetValue("ProjectorSetting", "camera.fade_alpha_right", this.fade_alpha_right.ToString("F5"));

        XMLSettings.Save();
    }

    /// <summary>
    /// Reset target for CameraOffset mode, filled once when is_def_cam_offset first becomes true.
    /// </summary>
    float def_cam_offset_y;
    float def_cam_offset_x;
    bool is_def_cam_offset = false;

    /// <summary>
    /// 0 selects the left overlay and 1 the right one. Only these two values are ever assigned.
    /// </summary>
    int usetfadeIndex = 0;
    /// <summary>
    /// Kept between frames because GUI.Window returns the dragged position, which is stored back
    /// each call.
    /// </summary>
    Rect windowrect = new Rect(0f, 0f, 400, 250);

    void OnGUI()
    {
        if (IsEnableManipulator)
            windowrect = GUI.Window(0, windowrect, OnWindowDraw, "Setup");

        Color currentColor = GUI.color;

        GUI.color = new Color(1, 1, 1, fade_alpha_left);
        // The left texture ends at the clamped offset. Example: offset 512 and size 100 cover x
        // 412 to 512. The right texture starts at its offset, so 512 and 100 cover 512 to 612.
        // Only the offset is clamped, not the width.
        GUI.DrawTexture(new Rect(Mathf.Clamp(this.offset_fade_left, 0f, Screen.width) - this.fade_size_left, 0f, this.fade_size_left, Screen.height), this.fadeTex_left);

        GUI.color = new Color(1, 1, 1, fade_alpha_right);
        GUI.DrawTexture(new Rect(Mathf.Clamp(this.offset_fade_right, 0f, Screen.width), 0f, this.fade_size_right, Screen.height), this.fadeTex_right);

        // Restored so that GUI drawn after this is not tinted with the fade alpha.
        GUI.color = currentColor;


    }

    private void OnWindowDraw(int id)
    {
        // With no argument, the whole window area can be dragged.
        GUI.DragWindow();
        GUILayout.Label("Projector Calibrator............");
        GUILayout.Label("");
        GUILayout.Label("Keys [LeftControl + L] - Load IBar (Close calibrator)");

        if (curentMode == ManipulatorMode.Point && selected_manip != null)
            GUILayout.Label("Current Mode [" + curentMode + "] - " + selected_manip.name.ToUpper());
        else
            GUILayout.Label("Current Mode [" + curentMode + "]");

        GUILayout.Label("SelectedPlane [" + selectedPlaneController.gameObject.name + "]");

        GUILayout.Label("");

        if (curentMode == ManipulatorMode.Point)
        {
            // Reads Shift from the GUI event so the help text matches the Shift branch in Update.
            if (Event.current.shift)
            {
                GUILayout.Label(string.Format("Key [{0}] ---- select next horizontal",
                   ProjectorCalibratorInput.GetKeys(MKeys.offsetLeft)));
                GUILayout.Label(string.Format("Key [{0}] ---- select prev horizontal",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetRight)));
                GUILayout.Label(string.Format("Key [{0}] ---- select next vertical",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetUp)));
                GUILayout.Label(string.Format("Key [{0}] ---- select prev vertical",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetDown)));
            }
            else
            {
                GUILayout.Label(string.Format("Key [{0}] ---- select points", KeyCode.LeftShift));
                GUILayout.Label(string.Format("Key [{0}] ---- move point left",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetLeft)));
                GUILayout.Label(string.Format("Key [{0}] ---- move point right",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetRight)));
                GUILayout.Label(string.Format("Key [{0}] ---- move point up",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetUp)));
                GUILayout.Label(string.Format("Key [{0}] ---- move point down",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetDown)));
            }
        }
        else if (curentMode == ManipulatorMode.CameraOffset)
        {
            GUILayout.Label(string.Format("Keys manipulator [{0}], [{1}], [{2}], [{3}]",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetLeft),
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetRight),
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetUp),
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetDown)));
            GUILayout.Label("camsController.x_offset ---- " + camsController.x_offset);
            GUILayout.Label("camsController.y_offset ---- " + camsController.y_offset);
        }
        else if (curentMode == ManipulatorMode.CameraAspect || curentMode == ManipulatorMode.SelectPlane)
        {
            GUILayout.Label(string.Format("Keys manipulator [{0}], [{1}]",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetLeft),
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetRight)));

            GUILayout.Label("camsController.aspect ---- " + camsController.aspect);
        }
        else if (curentMode == ManipulatorMode.CameraOffsetFade)
        {
            GUILayout.Label(string.Format("Key [{0}] ---- size fade", KeyCode.LeftShift));
            GUILayout.Label(string.Format("Fade moving [{0}], [{1}]",
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetLeft),
                    ProjectorCalibratorInput.GetKeys(MKeys.offsetRight)));


            // Shows only the overlay selected with keys 1 and 2.
            if (usetfadeIndex == 0)
            {
                GUILayout.Label("camsController.offset_fade_left ---- " + this.offset_fade_left);
                GUILayout.Label("camsController.fade_size_left ---- " + this.fade_size_left);
                GUILayout.Label("camsController.fade_alpha_left ---- " + this.fade_alpha_left);
            }
            else
            {
                GUILayout.Label("camsController.offset_fade_right ---- " + this.offset_fade_right);
                GUILayout.Label("camsController.fade_size_right ---- " + this.fade_size_right);
                GUILayout.Label("camsController.fade_alpha_right ---- " + this.fade_alpha_right);
            }
        }
    }

    void OnDestroy()
    {
        Camera.onPostRender -= OnCameraRender;
    }
}


/// <summary>
/// Maps each logical action to several key codes, any of which triggers it. Some keys are shared: M
/// for both mode and camera offset, and Plus for selectCorner, offsetUp and fadeAlphaUp.
/// </summary>
public class ProjectorCalibratorInput
{
    /// <summary>
    /// Every MKeys member has an entry here, so the lookups below do not throw KeyNotFoundException
    /// for any enum value.
    /// </summary>
    static Dictionary<MKeys, KeyCode[]> keys = new Dictionary<MKeys, KeyCode[]>
        {
            { MKeys.selectCorner, new KeyCode[] { KeyCode.Plus, KeyCode.KeypadPlus } },

            { MKeys.resetCorners, new KeyCode[] { KeyCode.R} },
            { MKeys.changeManipulatorMode, new KeyCode[] {KeyCode.M } },
            { MKeys.showGrid, new KeyCode[] {KeyCode.G } },

            { MKeys.showCorners, new KeyCode[] { KeyCode.C } },
            { MKeys.cameraOffset, new KeyCode[] { KeyCode.M } },

            { MKeys.offsetUp, new KeyCode[] { KeyCode.Plus, KeyCode.KeypadPlus, KeyCode.UpArrow } },
            { MKeys.offsetDown, new KeyCode[] { KeyCode.Minus, KeyCode.KeypadMinus, KeyCode.DownArrow } },
            { MKeys.fadeAlphaUp, new KeyCode[] { KeyCode.Plus, KeyCode.KeypadPlus, KeyCode.UpArrow } },
            { MKeys.fadeAlphaDown, new KeyCode[] { KeyCode.Minus, KeyCode.KeypadMinus, KeyCode.DownArrow } },
            { MKeys.offsetLeft, new KeyCode[] { KeyCode.LeftArrow } },
            { MKeys.offsetRight, new KeyCode[] { KeyCode.RightArrow } } ,

            { MKeys.toggleFade, new KeyCode[] { KeyCode.F } } ,
            { MKeys.toggleTexture, new KeyCode[] { KeyCode.T } } ,

        };

    /// <summary>
    /// True if any mapped key went down this frame. The loop stops at the first match.
    /// </summary>
    public static bool IsDown(MKeys key)
    {
        bool isKeyDown = false;
        for (int i = 0; i < keys[key].Length; i++)
            if (Input.GetKeyDown(keys[key][i]))
            {
                isKeyDown = true;
                break;
            }

        return isKeyDown;
    }

    /// <summary>
    /// Same scan as IsDown, but true while any mapped key is held.
    /// </summary>
    public static bool IsHoldDown(MKeys key)
    {
        bool isKeyDown = false;
        for (int i = 0; i < keys[key].Length; i++)
            if (Input.GetKey(keys[key][i]))
            {
                isKeyDown = true;
                break;
            }

        return isKeyDown;
    }

    /// <summary>
    /// Joins the key names with " | ", so offsetUp gives "Plus | KeypadPlus | UpArrow".
    /// </summary>
    public static string GetKeys(MKeys key)
    {
        string[] keysArr = Array.ConvertAll(keys[key], val => val.ToString());
        return string.Join(" | ", keysArr);
    }
}

/// <summary>
/// Logical actions used as keys of the dictionary in ProjectorCalibratorInput.
/// </summary>
public enum MKeys
{
    selectCorner, resetCorners, changeManipulatorMode, showGrid, showCorners, cameraOffset,
    offsetUp, offsetDown, fadeAlphaUp, fadeAlphaDown, offsetLeft, offsetRight, toggleFade, toggleTexture
}
