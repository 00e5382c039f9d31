/*
 * Turns depth frames into a downsampled terrain mesh and a one-byte-per-pixel texture, then runs
 * Emgu CV on that texture to find a working rectangle and hand contours. Frames come from a Kinect
 * sensor through DepthSourceManager or are replayed from depthData.bin. Awake loads settings
 * through XMLSettings, builds the grid mesh and texture, opens the sensor and starts a worker
 * thread running UpdateThread. On the main thread, Update puts a frame in depthData when that slot
 * is empty and uploads vertices and texture bytes; the worker records or replays the file, runs
 * RefreshData and then empties the slot. Both sides take the lock object locked around this shared
 * state, while calibration steps DepthDistance one unit per pass and AnalizeCalibrationData picks
 * the steadiest rectangle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows.Kinect;
using XMLSystem.Settings;

/// <summary>
/// The MeshFilter, MeshRenderer and MeshCollider are looked up on this object in Awake; without a
/// renderer the texture is not bound, and without a collider no physics mesh is updated.
/// </summary>
public class DepthSourceViewNature : MonoBehaviour
{
    /// <summary>
    /// Формат сохранения потока в файл
    /// </summary>
    public enum SaveSize
    {
        Size_100MB = 100,
        Size_200MB = 200,
        Size_300MB = 300,
        Size_400MB = 400
    }

    /// <summary>
    /// The Range limits only the Inspector slider; Awake, the calibrate methods and Update under
    /// UseUniversalSetup can assign any value. Depth samples are multiplied by _DepthScale (0.1)
    /// before being compared with these, so one unit here equals ten raw depth units.
    /// </summary>
    [Range(50, 450)]
    public float MinDepth = 150;
    /// <summary>
    /// Vertex heights are measured down from MaxDepth, so a sample lying exactly at MaxDepth gives
    /// height 0.
    /// </summary>
    [Range(50, 450)]
    public float MaxDepth = 350;

    /// <summary>
    /// Дистанция от камеры до песка, минимальное значение (или view diapazone)
    /// </summary>
    public float DepthSize = 15;
    /// <summary>
    /// Дистанция от камеры до песка, базовая дистанция
    /// </summary>
    public float DepthDistance = 100f;
    /// <summary>
    /// Working rectangle in depth-pixel coordinates. RefreshData keeps heights only for samples
    /// whose mirrored column lies inside it, so a zero-size rectangle flattens the whole mesh.
    /// </summary>
    [SerializeField]
    Rect roi = Rect.zero;
    /// <summary>
    /// Смещение от края
    /// </summary>
    public int offset = 40;

    /// <summary>
    /// Содержит информацию о калибровке для каждого значения DepthDistance
    /// </summary>
    Dictionary<float, CalibData> calibrationData = new Dictionary<float, CalibData>();

    /// <summary>
    /// Автоматическая калибровка на минимум
    /// </summary>
    public bool AutoCalibrateMin = true;

    /// <summary>
    /// Периодически обновлять коллайдер по сетке
    /// </summary>
    public bool UsePhisycs = true;
    /// <summary>
    /// Lerp factor applied to each vertex height per worker pass: with 0.05, a vertex at 0 heading
    /// for 50 reaches 2.5 after one pass and about 20 after ten.
    /// </summary>
    public float speedSmoothPhys = 0.05f;
    /// <summary>
    /// Lerp factor for each texture byte per pass; the result is cast to byte, which drops the
    /// fraction, so 100 heading for 127 at 0.15 becomes 104.
    /// </summary>
    public float speedSmoothTexture = 0.15f;

    /// <summary>
    /// Read by UpdateThread while recording to decide when the file is long enough to close.
    /// </summary>
    public SaveSize SavedFileSize = SaveSize.Size_100MB;
    public bool ShowGray = true;
    /// <summary>
    /// Side of the calibration square in local units before scaling; DrawCalibration multiplies
    /// half of it by localScale.
    /// </summary>
    int _CalibrateSample = 16;

    /// <summary>
    /// Supplies live frames and the frame width and height; Update logs an error and stops if it is
    /// unassigned, and RefreshData uses its dimensions even when replaying a file.
    /// </summary>
    public DepthSourceManager DepthSourceManager;

    /// <summary>
    /// When true, Update overwrites MinDepth and MaxDepth from DepthDistance and DepthSize every
    /// frame, so edits must go to those two fields to last.
    /// </summary>
    public bool UseUniversalSetup = false;

    public bool ShowCalibrateQuad = false;
    bool autoCalibrate = false;
    /// <summary>
    /// Also written directly by _AutoCalibrateROI, which re-arms the sweep without going through
    /// the property's reset.
    /// </summary>
    bool autoCalibrateFull = false;


    public bool ShowDebugView = false;
    public bool WriteToFile = false;
    public bool ReadFromFile = false;
    /// <summary>
    /// While set, ReadShorts rewinds to the start of the frame it just read, so replay keeps
    /// showing one frame.
    /// </summary>
    public bool PauseReadFromFile = false;

    public RawImage debugPreview;
    public Text debugText;

    /// <summary>
    /// Vertex count minus one along each axis; a 512×424 depth frame gives 128×106 vertices and a
    /// gridSize of (127, 105).
    /// </summary>
    Vector2 gridSize;

    KinectSensor _Sensor;
    Mesh _Mesh;
    Vector3[] _Vertices;
    Vector2[] _UV;
    int[] _Triangles;
    MeshFilter mf;
    /// <summary>
    /// One vertex is built per 4×4 block of depth pixels.
    /// </summary>
    const int _DownsampleSize = 4;
    /// <summary>
    /// Converts raw depth samples into the units of MinDepth and MaxDepth.
    /// </summary>
    const double _DepthScale = 0.1f;
    /// <summary>
    /// Guards depthData, the vertex array, rawTextureData and the file stream between Update and
    /// UpdateThread; the worker holds it for a whole pass, so Update never uploads a half-updated
    /// frame.
    /// </summary>
    object locked = new object();
    /// <summary>
    /// Loop condition of UpdateThread; cleared in OnDestroy and OnApplicationQuit.
    /// </summary>
    bool isRunning = true;

    /// <summary>
    /// Alpha8 texture with one byte per depth pixel, bound as the main texture of the renderer's
    /// materials. DrawDebugPreview, GetHand and GetHand2 read it back through channel 3 of a Bgra
    /// conversion, since Alpha8 keeps its data in alpha.
    /// </summary>
    internal Texture2D tex;
    /// <summary>
    /// Preview texture for debugPreview, created on first use and refilled afterwards.
    /// </summary>
    internal Texture2D cvtex;
    /// <summary>
    /// CPU copy of tex, written by RefreshDataTexture on the worker and uploaded by Update.
    /// </summary>
    byte[] rawTextureData;
    private Material LineMat;
    MeshCollider m_collider;
    /// <summary>
    /// Shared by replay and recording; null means no file is open yet.
    /// </summary>
    FileStream stream;
    BinaryWriter bw;
    BinaryReader br;
    /// <summary>
    /// Frame slot passed between the threads: Update fills it, and the worker empties it after
    /// RefreshData.
    /// </summary>
    ushort[] depthData = null;
    /// <summary>
    /// Replay buffer sized from the file header; ReadShorts fills it in place for each frame.
    /// </summary>
    ushort[] fileDepthData;
    /// <summary>
    /// Set from the worker once a recording is complete; Update then loads scene 0.
    /// </summary>
    bool isFileCreated;
    Thread thread;
    /// <summary>
    /// These callbacks are invoked from the worker thread.
    /// </summary>
    Action OnEndWriteFile;
    Action<long> OnWriteFile;
    Action<long> OnReadFile;


    public float _MinDepth
    {
        get { return MinDepth; }
        set { MinDepth = value; }
    }

    public float _MaxDepth
    {
        get { return MaxDepth; }
        set { MaxDepth = value; }
    }

    /// <summary>
    /// Рабочая область
    /// </summary>
    public Rect ROI
    {
        get { return roi; }

        set
        {
            // Only a changed value is logged and passed to a Setup component that has not yet
            // fixed its own ROI points; the field is stored in either case.
            if (roi != value)
            {
                Debug.Log("Set roi: " + value);
                var findSetup = FindObjectOfType<Setup>();
                if (findSetup != null && !findSetup.isSetROI)findSetup.SetRoiPoints(value.min, value.max);
            }
            roi = value;
        }
    }

    public bool AutoCalibrate
    {
        get
        {
            return autoCalibrate;
        }
        set
        {
            autoCalibrate = value;
        }
    }


    public bool AutoCalibrateFull
    {
        get
        {
            return autoCalibrateFull;
        }
        set
        {
            // Turning it on restarts the sweep: universal setup on, DepthDistance 50, DepthSize 20
            // (so Update derives MinDepth 50 and MaxDepth 70) and earlier results cleared. Turning
            // it off leaves these values alone, which AutoCalibrateROI relies on between steps.
            if (value)
            {
                UseUniversalSetup = true;
                DepthDistance = 50;
                DepthSize = 20;
                calibrationData.Clear();
            }

            autoCalibrateFull = value;
        }
    }

    public Mesh TerrainMesh
    {
        get { return _Mesh; }
    }

    /// <summary>
    /// Returns the array the worker thread writes, not a snapshot taken under the lock.
    /// </summary>
    public Vector3[] GridPoints
    {
        get { return _Vertices; }
    }

    public int[] GridTriangles
    {
        get { return _Triangles; }
    }

    public int DownsampleSize
    {
        get { return _DownsampleSize; }
    }

    public Vector2 GridSize
    {
        get { return gridSize; }
    }

    private bool IsRunning
    {
        get
        {
            return isRunning;
        }

        set
        {
            isRunning = value;
            Debug.Log("isRunning " + isRunning);
        }
    }

    private void Awake()
    {
        XMLSettings.ReloadXML(XMLSettings.FileName);
        ROI = XMLSettings.GetValueWithAdd("Volcano", "roi", ROI);
        WriteToFile = XMLSettings.GetValueWithAdd("KINECTDATA", "WriteToFile", false);
        SavedFileSize = XMLSettings.GetValueWithAdd("KINECTDATA", "SavedFileSize", SavedFileSize);
        ReadFromFile = XMLSettings.GetValueWithAdd("KINECTDATA", "ReadFromFile", false);

        ShowGray = XMLSettings.GetValueWithAdd("KINECTDATA", "ShowGrayDebugView", ShowGray);

        MinDepth = XMLSettings.GetValueWithAdd("KINECTDATA", "MinDepth", MinDepth);
        MaxDepth = XMLSettings.GetValueWithAdd("KINECTDATA", "MaxDepth", MaxDepth);
        // Derive the universal-setup pair from the loaded range so that switching
        // UseUniversalSetup on keeps it; MinDepth 150 and MaxDepth 350 give DepthDistance 150 and
        // DepthSize 200.
        DepthDistance = MinDepth;
        DepthSize = MaxDepth - MinDepth;
        var showQuad = XMLSettings.GetValueWithAdd("KINECTDATA", "ShowCalibrateQuad", ShowCalibrateQuad);
        // Force the field to false so the change test in ShowCalibrationQuad sees a change and
        // subscribes DrawCalibration when the saved value is true.
        ShowCalibrateQuad = false;
        ShowCalibrationQuad(showQuad);
        // Going through the setter means a saved true replaces the DepthDistance and DepthSize
        // just derived with the sweep start values.
        AutoCalibrateFull = XMLSettings.GetValueWithAdd("KINECTDATA", "AutoCalibrate", AutoCalibrateFull);
        AutoCalibrateMin = XMLSettings.GetValueWithAdd("KINECTDATA", "AutoCalibrateMin", AutoCalibrateMin);

        UsePhisycs = XMLSettings.GetValueWithAdd("KINECTDATA", "UsePhisycs", UsePhisycs);
        speedSmoothPhys = XMLSettings.GetValueWithAdd("KINECTDATA", "speedSmoothPhys", speedSmoothPhys);

        speedSmoothTexture = XMLSettings.GetValueWithAdd("KINECTDATA", "speedSmoothTexture", speedSmoothTexture);

        ShowDebugView = XMLSettings.GetValueWithAdd("KINECTDATA", "ShowDebugView", ShowDebugView);

        transform.position = XMLSettings.GetValueWithAdd("KINECTDATA", "PositionOffset", transform.position);
        var scale = XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScale", transform.localScale);
        // Height comes from the vertex y values, so the y scale is kept at 1.
        scale.y = 1;
        if (debugPreview != null)
        {
            var invertXTransform = debugPreview.transform.Find("Toggle");
            var invertYTransform = debugPreview.transform.Find("Toggle (1)");
            if (invertXTransform != null && invertYTransform != null)
            {
                var invertXToggle = invertXTransform.GetComponent<Toggle>();
                var invertYToggle = invertYTransform.GetComponent<Toggle>();

                invertXToggle.isOn = XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertX", false);
                invertYToggle.isOn = XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertY", false);
            }
            if (debugPreview.transform.Find("Image/MinDepthText") != null && debugPreview.transform.Find("Image/MaxDepthText") != null)
            {
                var textMIN = debugPreview.transform.Find("Image/MinDepthText").GetComponent<Text>();
                var textMAX = debugPreview.transform.Find("Image/MaxDepthText").GetComponent<Text>();
                textMIN.text = MinDepth.ToString();
                textMAX.text = MaxDepth.ToString();
            }

            var sliderCalibration = debugPreview.transform.FindX<Slider>("Slider");
            if (sliderCalibration != null)
            {
                // Shows the saved threshold, or 28 if none is stored, without firing the slider's
                // change callback.
                sliderCalibration.SetValueWithoutNotify(XMLSettings.GetValueWithAdd("Volcano", "threshold", 28));
            }
        }

        // Only the sign of x and z follows the invert flags and the magnitude is kept, so a saved
        // x of -2 becomes 2 when the flag is off and stays -2 when it is on.
        if (XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertX", false))
        {
            if (scale.x > 0) scale.x = -scale.x;
        }
        else if (scale.x < 0) scale.x *= -1;

        if (XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertY", false))
        {
            if (scale.z > 0) scale.z = -scale.z;
        }
        else if (scale.z < 0) scale.z *= -1;

        transform.localScale = scale;
        OnEndWriteFile = EndWriteFileEvent;
        OnWriteFile = FileWriteEvent;
        OnReadFile = FileReadEvent;
        // Without a default sensor, no mesh, texture or worker is created, and Update logs an
        // error every frame.
        _Sensor = KinectSensor.GetDefault();
        if (_Sensor != null)
        {
            var depthFrameDesc = _Sensor.DepthFrameSource.FrameDescription;

            mf = GetComponent<MeshFilter>();
            gridSize = new Vector2((depthFrameDesc.Width / _DownsampleSize) - 1, (depthFrameDesc.Height / _DownsampleSize) - 1);
            if (mf != null)
            {
                _Mesh = new Mesh();
                mf.mesh = _Mesh;

                CreateMesh((int)gridSize.x + 1, (int)gridSize.y + 1);
            }
            // Texture and byte buffer both match the full depth resolution at one byte per pixel,
            // so LoadRawTextureData can copy the buffer as it is.
            tex = new Texture2D(depthFrameDesc.Width, depthFrameDesc.Height, TextureFormat.Alpha8, false);
            rawTextureData = new byte[depthFrameDesc.Width * depthFrameDesc.Height];

            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                for (int i = 0; i < meshRenderer.materials.Length; i++)
                {
                    meshRenderer.materials[i].mainTexture = tex;
                }
            }
            if (!_Sensor.IsOpen)
            {
                _Sensor.Open();
            }

            m_collider = GetComponent<MeshCollider>();

            // The worker starts last, after the vertex arrays and texture buffer it writes exist.
            thread = new Thread(UpdateThread);
            thread.Start();
        }
    }

    /// <summary>
    /// Swaps in a single material and rebinds the depth texture as its main texture.
    /// </summary>
    public void SetupNewMaterial(Material mat)
    {
        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.material = mat;
            meshRenderer.material.mainTexture = tex;
        }
    }

    bool isRunningCheck = true;

    void Update()
    {
        // Loads scene 0 on the main thread once the worker has closed a finished recording.
        if (isFileCreated) SceneManager.LoadScene(0);

        if (UseUniversalSetup)
        {
            MinDepth = DepthDistance;
            MaxDepth = DepthDistance + DepthSize;
        }

        if (_Sensor == null)
        {
            Debug.LogError("Sensor is null");
            return;
        }


        if (_Mesh == null && mf != null)
        {
            Debug.LogError("Mesh is null");
            return;
        }
        if (_Vertices == null && mf != null)
        {
            _Vertices = _Mesh.vertices;
        }

        if (DepthSourceManager == null)
        {
            Debug.LogError("DepthSourceManager is null");
            return;
        }


        // Get depth data from DepthSourceManager
        if (depthData == null)
        {
            // Only once the worker has emptied the slot; when replaying, the worker's own
            // fileDepthData goes back so the next frame is read into it.
            lock (locked)
            {
                depthData = ReadFromFile ? fileDepthData : DepthSourceManager.GetData();
            }
        }

        // update mesh here
        lock (locked)
        {
            if (mf != null)
            {
                _Mesh.vertices = _Vertices;
                _Mesh.uv = _UV;
                _Mesh.triangles = _Triangles;
                _Mesh.RecalculateNormals();

                if (UsePhisycs && m_collider != null)
                {
                    // phisycs_t holds the last rebuild time, so the collider receives the mesh at
                    // most once per phisycs_time_update seconds (1 by default).
                    if (Time.time - phisycs_t > phisycs_time_update)
                    {
                        phisycs_t = Time.time;
                        m_collider.sharedMesh = _Mesh;
                    }
                }
            }

            if (rawTextureData != null)
            {
                var handle = GCHandle.Alloc(rawTextureData, GCHandleType.Pinned);
                using (var image = new Image<Gray, byte>(tex.width, tex.height, tex.width, handle.AddrOfPinnedObject()))
                {
                }
                handle.Free();
                // Upload the worker's bytes into tex; Apply sends them to the GPU.
                tex.LoadRawTextureData(rawTextureData);
                tex.Apply();
            }
        }

        // F1 toggles ShowDebugView, which enables the keyboard adjustments below.
        if (Input.GetKeyDown(KeyCode.F1)) ShowDebugView = !ShowDebugView;
        if (ShowDebugView && debugPreview != null)
        {
            if (debugText) debugText.text = "Plus/Minus - change GroundScale\n";
            if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Plus))
            {
                // Grow x and z by one unit per second of holding, working on magnitudes and then
                // restoring the signs from the saved invert flags. For example, (-2, 1, 3) with X
                // inverted, held for 0.5 s, becomes (-2.5, 1, 3.5).
                var scale = transform.localScale;
                scale.x = Mathf.Abs(scale.x);
                scale.y = Mathf.Abs(scale.y);
                scale.z = Mathf.Abs(scale.z);
                scale += Vector3.one * Time.deltaTime;
                scale.y = 1;

                if (XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertX", false))
                {
                    if (scale.x > 0) scale.x = -scale.x;
                }
                else if (scale.x < 0) scale.x *= -1;

                if (XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertY", false))
                {
                    if (scale.z > 0) scale.z = -scale.z;
                }
                else if (scale.z < 0) scale.z *= -1;

                transform.localScale = scale;
            }
            else if (Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.Minus))
            {
                // Mirror of the plus branch, shrinking the x and z magnitudes by one unit per
                // second before the signs are restored.
                var scale = transform.localScale;
                scale.x = Mathf.Abs(scale.x);
                scale.y = Mathf.Abs(scale.y);
                scale.z = Mathf.Abs(scale.z);
                scale -= Vector3.one * Time.deltaTime;
                scale.y = 1;

                if (XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertX", false))
                {
                    if (scale.x > 0) scale.x = -scale.x;
                }
                else if (scale.x < 0) scale.x *= -1;

                if (XMLSettings.GetValueWithAdd("KINECTDATA", "GroundScaleInvertY", false))
                {
                    if (scale.z > 0) scale.z = -scale.z;
                }
                else if (scale.z < 0) scale.z *= -1;

                transform.localScale = scale;
            }
            if (debugText) debugText.text += "LeftArrow/RightArrow/UpArrow/DownArrow - change PositionOffset\n";
            // Moves 10 units per second; the else-if chain honours only one arrow per frame, with
            // left taking precedence.
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                transform.position += -Vector3.right * Time.deltaTime * 10;
            }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                transform.position += Vector3.right * Time.deltaTime * 10;
            }
            else if (Input.GetKey(KeyCode.UpArrow))
            {
                transform.position += Vector3.forward * Time.deltaTime * 10;
            }
            else if (Input.GetKey(KeyCode.DownArrow))
            {
                transform.position += -Vector3.forward * Time.deltaTime * 10;
            }
        }
        else
        {
            if (debugText) debugText.text = "";
        }
    }

    /// <summary>
    /// Stores the flag in the settings and applies it at once by setting the sign of the x scale.
    /// </summary>
    public void GroundInvertByX(bool invert)
    {
        XMLSettings.SetValue("KINECTDATA", "GroundScaleInvertX", invert, false, true);
        var scale = transform.localScale;
        scale.y = 1;
        if (invert)
        {
            if (scale.x > 0) scale.x = -scale.x;
        }
        else if (scale.x < 0) scale.x *= -1;

        transform.localScale = scale;
    }

    /// <summary>
    /// The Y flag maps to the z scale, since the grid lies in the XZ plane.
    /// </summary>
    public void GroundInvertByY(bool invert)
    {
        XMLSettings.SetValue("KINECTDATA", "GroundScaleInvertY", invert, false, true);
        var scale = transform.localScale;
        scale.y = 1;
        if (invert)
        {
            if (scale.z > 0) scale.z = -scale.z;
        }
        else if (scale.z < 0) scale.z *= -1;

        transform.localScale = scale;
    }

    /// <summary>
    /// Nudges MinDepth by 0.1 and refreshes the two depth labels in the preview.
    /// </summary>
    public void MinDepthCalibrate(bool up)
    {
        if (up) MinDepth += 0.1f;
        else MinDepth -= 0.1f;

        // Re-derive the pair, because Update under UseUniversalSetup rebuilds MinDepth and
        // MaxDepth from them each frame and would otherwise undo the step.
        if (UseUniversalSetup)
        {
            DepthDistance = MinDepth;
            DepthSize = MaxDepth - MinDepth;
        }

        if (debugPreview != null)
        {
            var textMIN = debugPreview.transform.Find("Image/MinDepthText").GetComponent<Text>();
            var textMAX = debugPreview.transform.Find("Image/MaxDepthText").GetComponent<Text>();
            textMIN.text = MinDepth.ToString();
            textMAX.text = MaxDepth.ToString();
        }
    }

    /// <summary>
    /// Same as MinDepthCalibrate but for MaxDepth; with universal setup, DepthSize grows or shrinks
    /// by the 0.1 step.
    /// </summary>
    public void MaxDepthCalibrate(bool up)
    {
        if (up) MaxDepth += 0.1f;
        else MaxDepth -= 0.1f;

        if (UseUniversalSetup)
        {
            DepthDistance = MinDepth;
            DepthSize = MaxDepth - MinDepth;
        }

        if (debugPreview != null)
        {
            var textMIN = debugPreview.transform.Find("Image/MinDepthText").GetComponent<Text>();
            var textMAX = debugPreview.transform.Find("Image/MaxDepthText").GetComponent<Text>();
            textMIN.text = MinDepth.ToString();
            textMAX.text = MaxDepth.ToString();
        }
    }

    /// <summary>
    /// Persists the adjusted range, scale and position; the invert flags are stored as they change
    /// by GroundInvertByX and GroundInvertByY.
    /// </summary>
    public void SaveDebugSetup()
    {
        XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        XMLSettings.SetValue("KINECTDATA", "MaxDepth", MaxDepth);
        XMLSettings.SetValue("KINECTDATA", "GroundScale", transform.localScale);
        XMLSettings.SetValue("KINECTDATA", "PositionOffset", transform.position);
        XMLSettings.Save();
    }

    /// <summary>
    /// Scale applied to the 512×424 footprint drawn by OnDrawGizmos.
    /// </summary>
    [SerializeField]
    float gizmo_mul = 0.5f;
    /// <summary>
    /// Draws the depth band as a box resting on the object's position. With MinDepth 150 and
    /// MaxDepth 350 it is 200 high, centred 100 above, and 256 by 212 across at the default
    /// gizmo_mul.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position + new Vector3(0, (MaxDepth - MinDepth) * 0.5f, 0), new Vector3(512 * gizmo_mul, (MaxDepth - MinDepth), 424 * gizmo_mul));
    }

    /// <summary>
    /// Removes the static Camera.onPostRender subscription so the destroyed object is no longer
    /// called. It then stops the worker and waits before destroying the textures and mesh that the
    /// worker and Update use.
    /// </summary>
    private void OnDestroy()
    {
        Camera.onPostRender -= DrawCalibration;
        isRunningCheck = false;
        IsRunning = false;
        if (thread != null)
        {
            thread.Abort();
        }
        Thread.Sleep(100);

        DestroyImmediate(tex);
        if (cvtex != null) DestroyImmediate(cvtex);
        if (_Mesh != null) DestroyImmediate(_Mesh);
    }

    /// <summary>
    /// Stops the worker loop and closes the sensor if it is open.
    /// </summary>
    private void OnApplicationQuit()
    {
        isRunningCheck = false;
        IsRunning = false;
        if (_Sensor != null)
        {
            if (_Sensor.IsOpen)
            {
                _Sensor.Close();
            }
            _Sensor = null;
        }
    }

    /// <summary>
    /// Builds a flat grid centred on the origin, with x to the right and rows running toward -z;
    /// with width 128 and height 106, vertex 0 sits at (-64, 0, 53). Each cell adds two triangles
    /// of 6 indices, so that grid needs 127 × 105 × 6 = 80,010.
    /// </summary>
    private void CreateMesh(int width, int height)
    {
        _Vertices = new Vector3[width * height];
        _UV = new Vector2[width * height];
        _Triangles = new int[6 * ((width - 1) * (height - 1))];

        int triangleIndex = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int index = (y * width) + x;
                _Vertices[index] = new Vector3(x - (width / 2), 0, -y + (height / 2));
                _UV[index] = new Vector2((float)x / width, (float)y / height);


                // Skip the last row/col
                if (x != (width - 1) && y != (height - 1))
                {
                    // The winding topLeft, topRight, bottomLeft is clockwise seen from +y, which
                    // Unity draws as the front, so the surface faces up.
                    int topLeft = index;
                    int topRight = topLeft + 1;
                    int bottomLeft = topLeft + width;
                    int bottomRight = bottomLeft + 1;

                    _Triangles[triangleIndex++] = topLeft;
                    _Triangles[triangleIndex++] = topRight;
                    _Triangles[triangleIndex++] = bottomLeft;
                    _Triangles[triangleIndex++] = bottomLeft;
                    _Triangles[triangleIndex++] = topRight;
                    _Triangles[triangleIndex++] = bottomRight;
                }
            }
        }

        _Mesh.vertices = _Vertices;
        _Mesh.uv = _UV;
        _Mesh.triangles = _Triangles;
        _Mesh.RecalculateNormals();
    }

    /// <summary>
    /// Returns true when the z of ab × bc is positive and false for collinear points. For a (0,0),
    /// b (1,0), c (1,1) it gives 1·1 − 0·0 = 1, which in image coordinates with y down is a
    /// clockwise turn.
    /// </summary>
    public static bool IsClockWise(Point ps_a, Point ps_b, Point ps_c)
    {
        Vector2 a = ps_a;
        Vector2 b = ps_b;
        Vector2 c = ps_c;

        Vector2 ab = (b - a);
        Vector2 bc = (c - b);

        double cross_z = ab.x * bc.y - ab.y * bc.x; //нашли z-координату кросс-произведения векторов ab и bc

        if (cross_z > 0)    //если она больше 0, то вершина C лежит справа от прямой AB
            return true;
        else
            return false;
    }

    /// <summary>
    /// Time of the last collider rebuild, compared in Update.
    /// </summary>
    private float phisycs_t = 0;
    /// <summary>
    /// Seconds between collider rebuilds.
    /// </summary>
    float phisycs_time_update = 1;
    // Processes new depth data
    void UpdateThread()
    {
        // Each iteration takes the lock for its whole body; with no frame and no replay it does
        // nothing and re-locks at once, polling until Update fills depthData.
        while (IsRunning)
        {
            lock (locked)
            {
                #region  Чтение из файла
                if (ReadFromFile)
                {
                    // First replay pass: the file starts with an Int32 sample count. The buffer
                    // sized from it is also placed in depthData, so the first frame is read right
                    // away.
                    if (stream == null)
                    {
                        stream = File.OpenRead("depthData.bin");
                        br = new BinaryReader(stream);
                        int lenght = br.ReadInt32();
                        depthData = fileDepthData = new ushort[lenght];
                    }

                    if (depthData != null)
                    {
                        // Reads the next frame into the buffer; the 5 ms sleep happens while
                        // holding the lock, which paces replay.
                        ReadShorts(depthData);
                        OnReadFile(br.BaseStream.Position);
                        Thread.Sleep(5);
                    }
                }
                #endregion 

                if (depthData != null)
                {
                    #region Запись в файл
                    // Recording is skipped in replay mode because both modes share stream.
                    if (WriteToFile && !ReadFromFile)
                    {
                        if (stream == null)
                        {
                            stream = File.OpenWrite("depthData.bin");
                            bw = new BinaryWriter(stream);
                            // Header: the sample count as an Int32, the same value replay reads
                            // back.
                            bw.Write(depthData.Length);
                        }

                        // Each frame follows as 2-byte samples; a 512×424 frame is 434,176 bytes.
                        // At Size_100MB the file first exceeds the limit after 236 frames (4 + 236
                        // × 434,176 = 102,465,540 bytes).
                        WriteShorts(depthData);

                        OnWriteFile(stream.Length);

                        // The size limit is SavedFileSize times 1,024,000 bytes. For example,
                        // Size_100MB stops after about 102.4 million bytes. After that the file is
                        // closed and OnEndWriteFile has Update reload scene 0.
                        if (stream.Length > 1024000 * (int)SavedFileSize)
                        {
                            bw.Close();
                            stream.Close();
                            stream.Dispose();
                            bw = null;
                            stream = null;
                            WriteToFile = false;

                            OnEndWriteFile();
                        }
                    }
                    #endregion

                    // Рендерим точки
                    try
                    {
                        // Both modes take the frame size from DepthSourceManager, so a replayed
                        // file must match the sensor's resolution.
                        RefreshData(depthData, DepthSourceManager.DepthWidth, DepthSourceManager.DepthHeight);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }

                    // Clearing depthData signals Update to fetch the next frame from
                    // DepthSourceManager, or to hand back the file buffer when replaying. This
                    // null/non-null handoff is how the two threads take turns on the buffer.
                    depthData = null;
                }
            }
        }

        // Release the file once the loop ends.
        if (br != null) br.Close();
        if (bw != null) bw.Close();
    }

    private void FileWriteEvent(long bytes)
    {
        Debug.Log("Write file: " + bytes.ToString() + " mb");
    }

    private void FileReadEvent(long bytes)
    {

    }

    private void EndWriteFileEvent()
    {
        Debug.Log("File has created!");
        // Called on the worker thread: Update loads the scene on the main thread.
        isFileCreated = true;
    }

    /// <summary>
    /// BinaryWriter writes each sample as two little-endian bytes.
    /// </summary>
    private void WriteShorts(ushort[] values)
    {
        foreach (var v in values)
        {
            bw.Write(v);
        }
    }

    private void ReadShorts(ushort[] values)
    {
        // Remember where this frame began so a pause can rewind to it.
        var frameStart = br.BaseStream.Position;
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = br.ReadUInt16();
        }
        if (PauseReadFromFile) br.BaseStream.Position = frameStart;
        // At the end of the data, jump to byte 4, just past the header, so replay loops. A file of
        // two 434,176-byte frames is 868,356 bytes, and after the second frame the position
        // 868,356 passes the test.
        if (!br.BaseStream.CanRead || br.BaseStream.Position >= br.BaseStream.Length - 1)
        {
            br.BaseStream.Position = 4;
        }
    }

    /// <summary>
    /// Рендерим сетку, в качестве вершин помещаем значение глубины
    /// </summary>
    void RefreshData(ushort[] depthData, int width, int height)
    {
        Rect available = ROI;

        // Visits the top-left pixel of each 4×4 block; for width 512, x = 8 and y = 12 map to
        // vertex 3 × 128 + 2 = 386. Every block also refreshes its texture bytes, whether or not
        // its height is kept.
        for (int y = 0; y < height; y += _DownsampleSize)
        {

            for (int x = 0; x < width; x += _DownsampleSize)
            {
                int xI = x / _DownsampleSize;
                int index = ((y / _DownsampleSize) * (width / _DownsampleSize)) + xI;
                int mirroredX = width - x;


                // Frame edges and samples outside ROI are held at height 0. The ROI test uses the
                // mirrored column, so x = 8 is tested as 504.
                if (x == 0 || x == width - 1 || y == 0 || y == height - 1 || !available.Contains(new Vector2(mirroredX, y)))
                {
                    _Vertices[index].y = 0;
                    RefreshDataTexture(depthData, x, y, DepthSourceManager.DepthWidth, DepthSourceManager.DepthHeight);
                }
                else
                {
                    // The last block in each row and column is flattened too, for example x = 508
                    // when the width is 512.
                    if (x + _DownsampleSize >= width || y + _DownsampleSize >= height)
                    {
                        _Vertices[index].y = 0;
                        RefreshDataTexture(depthData, x, y, DepthSourceManager.DepthWidth, DepthSourceManager.DepthHeight);
                    }
                    else
                    {
                        // Depth rows are mirrored horizontally: column x reads sample width - x,
                        // so the mesh and the ROI test (which also uses mirroredX) agree with the
                        // flipped texture written in RefreshDataTexture.
                        int i = (y * width) + (mirroredX - 1);
                        double depth = depthData[i];

                        depth *= _DepthScale;

                        // Height is MaxDepth minus the scaled depth, eased by speedSmoothPhys.
                        // With MaxDepth 350, a raw 3000 becomes 300 and a target of 50; a raw 0
                        // targets MaxDepth itself.
                        _Vertices[index].y = Mathf.Lerp(_Vertices[index].y, MaxDepth - (float)depth, speedSmoothPhys);
                        RefreshDataTexture(depthData, x, y, DepthSourceManager.DepthWidth, DepthSourceManager.DepthHeight);
                    }
                }
            }
        }
    }

    void RefreshDataTexture(ushort[] depthData, int _x, int _y, int width, int height)
    {
        // Maps raw depth to a byte over the band MinDepth..MaxDepth in raw units. With 150 and
        // 350, clampMin is 1500 and the band is 2000 wide, so a raw 2500 gives 0.5 × 255 = 127.5,
        // stored as 127. Nearer samples are darker: raw values below 1500, including 0, give 0,
        // and those past 3500 give 255.
        float clampMin = MinDepth * 10;
        float clampMax = MaxDepth * 10 - clampMin;
        // Both loops stop at the frame edge as well as at the block edge.
        for (int y = _y; y < height && y < _y + _DownsampleSize; ++y)
        {
            for (int x = _x; x < width && x < _x + _DownsampleSize; ++x)
            {
                // The depth value of the index, loaded from the buffer that we receive from the device
                int i = (y * width) + (width - x - 1);
                var clamped = (byte)(Mathf.Clamp01((float)((((double)depthData[i]) - clampMin) / clampMax)) * 255f);
                rawTextureData[i] = (byte)Mathf.Lerp(rawTextureData[i], clamped, speedSmoothTexture);
            }
        }
    }

    /// <summary>
    /// Рендерим дебаг текстуру
    /// </summary>
    public void DrawDebugPreview()
    {
        // Runs only with ShowDebugView on. Channel 3 of the Bgra conversion holds the Alpha8 depth
        // bytes.
        if (ShowDebugView)
        {
            if (tex == null) return;
            using (var renderTextureData = tex.Texture2dToImage<Bgra, byte>(FlipType.None))
            {
                using (var grayTextureData = renderTextureData[3])
                {
                    if (ROI != Rectangle.Empty && !AutoCalibrateFull)
                    {
                        // Keep ROI inside the image: in a 512-wide image, x 480 with width 64
                        // moves to x 448. Width and height are then cut to fit and held to at
                        // least 1.
                        Rect r = ROI;
                        r.x = Mathf.Clamp(ROI.x, 0, grayTextureData.Width - ROI.width);
                        r.y = Mathf.Clamp(ROI.y, 0, grayTextureData.Height - ROI.height);
                        r.width = Mathf.Clamp(ROI.width, 1, grayTextureData.Width - r.x);
                        r.height = Mathf.Clamp(ROI.height, 1, grayTextureData.Height - r.y);
                        ROI = r;
                    }
                    else if (AutoCalibrateFull)
                    {
                        // With a full calibration pending, this runs a single detection pass (full
                        // is false), which sets ROI and then clears the calibration flags.
                        AutoCalibrateROI(renderTextureData, grayTextureData, false);
                    }
                    // Outline the current ROI on whichever image is shown.
                    if (ShowGray) CvInvoke.Rectangle(grayTextureData, ROI, new MCvScalar(255, 255, 255, 255), 2, LineType.FourConnected);
                    else CvInvoke.Rectangle(renderTextureData, ROI, new MCvScalar(10, 255, 255, 255), 2, LineType.FourConnected);

                    if (debugPreview.gameObject.activeSelf == false)
                    {
                        debugPreview.gameObject.SetActive(true);
                    }
                    // The first call creates the preview texture in the shown format; later calls
                    // copy into it.
                    if (cvtex == null)
                    {
                        if (ShowGray)
                        {
                            cvtex = grayTextureData.ImageToTexture2D();
                        }
                        else
                        {
                            cvtex = renderTextureData.ImageToTexture2D();
                        }
                        debugPreview.texture = cvtex;
                    }
                    else
                    {
                        if (ShowGray) TextureConvert.ApplyImageToTexture2D(grayTextureData, cvtex);
                        else renderTextureData.ApplyImageToTexture2D(cvtex);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Bounds of the calibration sweep over DepthDistance; AnalizeCalibrationData scans from the
    /// lower bound up to, but not including, the upper one.
    /// </summary>
    int minCalibrateVal = 50;
    int maxCalibrateVal = 200;
    /// <summary>
    /// Looks at the whole image and finds contours, simplifying each to a polygon within 3% of its
    /// perimeter. It keeps those with more than two corners, an area from 40,000 up to 100,000 and
    /// a bounding-box centre within 100 pixels of (256, 212), the middle of a 512×424 frame. A
    /// 250×200 box centred there qualifies.
    /// </summary>
    public bool AutoCalibrateROI(Image<Bgra, byte> bgraimg, Image<Gray, byte> gray, bool full)
    {
        gray.ROI = Rectangle.Empty;

        List<RotatedRect> listOfRect = new List<RotatedRect>();
        using (var contours = new VectorOfVectorOfPoint())
        {
            CvInvoke.FindContours(gray,
              contours,
              null,
              Emgu.CV.CvEnum.RetrType.List,
              ChainApproxMethod.ChainApproxSimple);
            for (int i = 0; i < contours.Size; i++)
            {
                using (VectorOfPoint approxContour = new VectorOfPoint())
                {
                    double perimeter = CvInvoke.ArcLength(contours[i], true);
                    double k = 0.03;
                    //using 3% approximation accuracy
                    CvInvoke.ApproxPolyDP(contours[i], approxContour, perimeter * k, true);

                    if (approxContour.Size > 2)
                    {
                        //only consider contours with area between 40000 and 100000
                        double area = CvInvoke.ContourArea(approxContour, false);
                        if (area >= 40000 && area < 100000)
                        {
                            var r = CvInvoke.BoundingRectangle(contours[i]);
                            RotatedRect rt = new RotatedRect(r.Center, r.Size, 0);
                            if (((Vector2)rt.Center - new Vector2(256, 212)).magnitude < 100)
                            {
                                listOfRect.Add(rt);
                            }
                        }
                    }
                }
            }
        }


        // The kept rectangles, all built with angle 0, are averaged into ROI, and their count is
        // stored as saturation under the current DepthDistance. With none found, a zero rectangle
        // and saturation 1 are stored and ROI is cleared.
        if (listOfRect.Count > 0)
        {
            Vector2 sumCenter = new Vector2();
            Vector2 sumSize = new Vector2();
            float sumAngle = 0;
            foreach (var r in listOfRect)
            {
                sumAngle += r.Angle;
                sumCenter += (Vector2)r.Center;
                sumSize += (Vector2)r.Size;
            }

            ROI = new RotatedRect((System.Drawing.PointF)(sumCenter / listOfRect.Count), (SizeF)(sumSize / listOfRect.Count), sumAngle / listOfRect.Count).MinAreaRect();
            Debug.LogWarning("DepthDistance: " + DepthDistance + ", saturation: " + listOfRect.Count);
            calibrationData.Add(DepthDistance, new CalibData()
            {
                rect = ROI,
                saturation = listOfRect.Count / 1
            });
        }
        else
        {
            calibrationData.Add(DepthDistance, new CalibData()
            {
                rect = Rect.zero,
                saturation = 1
            });
            ROI = Rect.zero;
        }


        // A single pass (full false) stops here and clears its record and flags.
        if (!full)
        {
            calibrationData.Clear();
            AutoCalibrate = false;
            AutoCalibrateFull = false;
            return true;
        }
        //SecondPass
        else if (DepthDistance >= maxCalibrateVal)
        {
            BestCalibRect best;
            // The sweep has reached maxCalibrateVal: on success DepthDistance jumps to the largest
            // distance in the best run, and ROI takes that run's averaged rectangle.
            if (AnalizeCalibrationData(out best))
            {
                best.Distances.Sort();
                DepthDistance = best.Distances[best.Distances.Count - 1];
                ROI = best.rect;
                AutoCalibrateFull = false;
                Debug.LogWarning("BEST CALIB: " + best.Distances[best.Distances.Count - 1]);
                return true;
            }
            else
            {
                // With no usable run, the band narrows by one and the sweep restarts, with
                // DepthDistance 49 becoming 50 at the increment below. Once DepthSize is 8 or less
                // it gives up and returns false.
                if (DepthSize > 8)
                {
                    DepthDistance = minCalibrateVal - 1;
                    DepthSize--; //Уменьшаем канал
                    calibrationData.Clear();
                }
                else
                {
                    AutoCalibrateFull = false;
                    return false;
                }
            }
        }

        // Advance one unit and drop the flag through the property, which does not reset on false;
        // the coroutine raises the backing field again after 0.1 s. A sweep from 50 to 200 takes
        // 151 passes, each waiting at least 0.1 s.
        DepthDistance++;
        AutoCalibrateFull = false;//Снимаем флаг
        StartCoroutine(_AutoCalibrateROI());
        return true;
    }

    /// <summary>
    /// One run of neighbouring distances whose rectangles agree; Count starts at the first entry's
    /// saturation and grows by one per merged distance.
    /// </summary>
    private class BestCalibRect
    {
        public float depthSize;
        public int Count;
        public Rect rect;
        public override string ToString()
        {
            return $"[BEST] ({rect}), {Count}, {string.Join(":", Distances.ConvertAll(d => d.ToString()).ToArray())}";
        }
        public List<float> Distances = new List<float>();
    }

    /// <summary>
    /// Result of one pass: the averaged rectangle and the number of candidate rectangles found.
    /// </summary>
    private class CalibData
    {
        public Rect rect;
        public int saturation;
    }

    /// <summary>
    /// Анализирует результат калибровки
    /// </summary>
    bool AnalizeCalibrationData(out BestCalibRect bestCalib)
    {
        bestCalib = null;
        if (calibrationData.Count == 0) return false;

        Rect? rLast = null;
        // First drop passes that found nothing (zero width or height); gaps left this way do not
        // split runs below, because only present keys are visited.
        for (int i = minCalibrateVal; i < maxCalibrateVal; i++)
        {
            if (calibrationData.ContainsKey(i))
            {
                var data = calibrationData[i];
                if (data.rect.width == 0 || data.rect.height == 0)
                {
                    calibrationData.Remove(i);
                }
            }
        }
        if (calibrationData.Count == 0)
        {//не удалось откалибровать
            bestCalib = null;
            return false;
        }
        List<BestCalibRect> runs = new List<BestCalibRect>();
        // Walk the distances upward, merging each entry into the current run when its size and
        // centre are both within 10 pixels of the run's rectangle, which is then averaged with it
        // corner by corner. Centres (256, 212) at 60 and (258, 213) at 61 merge, while (300, 212)
        // at 62 starts a new run.
        for (int i = minCalibrateVal; i < maxCalibrateVal; i++)
        {
            if (calibrationData.ContainsKey(i))
            {
                var val = calibrationData[i];
                if (rLast == null)
                {
                    rLast = val.rect;
                    runs.Add(new BestCalibRect()
                    {
                        Distances = new List<float>() { i },
                        Count = val.saturation,
                        rect = val.rect
                    });
                }
                else
                {
                    if ((rLast.Value.size - val.rect.size).magnitude < 10 && (rLast.Value.center - val.rect.center).magnitude < 10)
                    {
                        calibrationData.Remove(i);
                        Vector2 min = (val.rect.min + rLast.Value.min) * 0.5f;
                        Vector2 max = (val.rect.max + rLast.Value.max) * 0.5f;
                        rLast = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
                        var lastRun = runs[runs.Count - 1];

                        lastRun.Count += 1;
                        lastRun.rect = rLast.Value;
                        lastRun.Distances.Add(i);
                        continue;
                    }
                    else
                    {
                        rLast = val.rect;
                        runs.Add(new BestCalibRect()
                        {
                            Distances = new List<float>() { i },
                            Count = val.saturation,
                            rect = val.rect
                        });
                    }
                }
            }
        }
        if (runs.Count > 0)
        {
            // A run is dropped only if its Count is below both 8 and DepthSize, so DepthSize 20
            // needs at least 8 and DepthSize 5 needs at least 5. The largest remaining Count wins.
            runs.RemoveAll(b => b.Count < 8 && b.Count < DepthSize);
            if (runs.Count == 0) return false;
            runs.Sort((a, b) => a.Count.CompareTo(b.Count));

            bestCalib = runs[runs.Count - 1];
            return true;
        }
        else
        {
            bestCalib = null;
            return false;
        }
    }

    /// <summary>
    /// Waits 0.1 s, then sets the backing field directly, re-arming the sweep without the
    /// property's reset.
    /// </summary>
    IEnumerator _AutoCalibrateROI()
    {
        yield return new WaitForSeconds(.1f);
        autoCalibrateFull = true;//Включаем флаг
    }

    /// <summary>
    /// Crops offset pixels from each side, so a 512×424 texture with offset 40 leaves 432×344 at
    /// (40, 40). It applies an inverted binary threshold to the depth channel, turning values at or
    /// below threshold (the nearer, darker ones) white, then blurs 9×9.
    /// </summary>
    public bool GetHand(int threshold, out Vector2 res)
    {
        res = Vector2.zero;
        threshold = Mathf.Clamp(threshold, 0, 255);

        bool hasContours = false;
        using (var bgraimg = tex.Texture2dToImage<Bgra, byte>(FlipType.None))
        {
            bgraimg.ROI = new Rectangle(offset, offset, tex.width - offset * 2, tex.height - offset * 2);

            using (var gray = bgraimg[3])
            {
                CvInvoke.Threshold(gray, gray, threshold, 255, ThresholdType.BinaryInv);
                CvInvoke.GaussianBlur(gray, gray, new System.Drawing.Size(9, 9), 3);

                using (var contours = new VectorOfVectorOfPoint())
                {
                    CvInvoke.FindContours(gray,
                      contours,
                      null,
                      RetrType.List,
                      ChainApproxMethod.ChainApproxSimple);
                    // Takes the first contour in the list whose simplified area exceeds 900 square
                    // pixels, such as a 30×30 patch. It returns that contour's bounding-box centre
                    // divided by the texture width and height.
                    for (int i = 0; i < contours.Size; i++)
                    {
                        using (VectorOfPoint approxContour = new VectorOfPoint())
                        {
                            double perimeter = CvInvoke.ArcLength(contours[i], true);
                            double k = 0.03;
                            //using 3% approximation accuracy
                            CvInvoke.ApproxPolyDP(contours[i], approxContour, perimeter * k, true);

                            //only consider contours with area greater than 900
                            if (CvInvoke.ContourArea(approxContour, false) > 900)
                            {
                                hasContours = true;

                                var rect = CvInvoke.BoundingRectangle(contours[i]);
                                res = new Vector2((float)rect.Center.X / tex.width, (float)rect.Center.Y / tex.height);

                                break;
                            }
                        }
                    }



                    if (ShowDebugView)
                    {
                        if (!debugPreview.gameObject.activeSelf)
                        {
                            debugPreview.gameObject.SetActive(true);
                        }
                        // The preview changes only when a contour was found, and every contour is
                        // drawn, not just the chosen one.
                        if (hasContours)
                        {
                            if (cvtex == null)
                            {
                                if (ShowGray)
                                {
                                    CvInvoke.DrawContours(gray, contours, -1, new MCvScalar(0), 3);
                                    cvtex = gray.ImageToTexture2D();
                                }
                                else
                                {
                                    CvInvoke.DrawContours(bgraimg, contours, -1, new MCvScalar(255, 0, 255, 255), 3);
                                    cvtex = bgraimg.ImageToTexture2D();
                                }
                                debugPreview.texture = cvtex;
                            }
                            else
                            {
                                if (ShowGray)
                                {
                                    CvInvoke.DrawContours(gray, contours, -1, new MCvScalar(0), 3);
                                    TextureConvert.ApplyImageToTexture2D(gray, cvtex);
                                }
                                else
                                {
                                    CvInvoke.DrawContours(bgraimg, contours, -1, new MCvScalar(255, 0, 255, 255), 3);
                                    TextureConvert.ApplyImageToTexture2D(bgraimg, cvtex);
                                }
                            }
                        }
                    }
                    else debugPreview.gameObject.SetActive(false);
                }
            }
        }
        return hasContours;
    }
    /// <summary>
    /// Uses the same threshold and crop as GetHand but returns every contour over 900 square pixels
    /// as a minimum-area rotated rectangle. Centre and size are divided by the cropped width and
    /// height, so a centre of (216, 172) in a 432×344 crop becomes (0.5, 0.5), and the angle passes
    /// through unchanged. res stays null, and the result is false, when nothing qualifies.
    /// </summary>
    public bool GetHand2(int threshold, out RotatedRect[] res)
    {
        res = null;
        List<RotatedRect> found = new List<RotatedRect>();
        threshold = Mathf.Clamp(threshold, 0, 255);
        using (var bgraimg = tex.Texture2dToImage<Bgra, byte>(FlipType.None))
        {
            bgraimg.ROI = new Rectangle(offset, offset, tex.width - offset * 2, tex.height - offset * 2);

            using (var gray = bgraimg[3])
            {
                CvInvoke.Threshold(gray, gray, threshold, 255, ThresholdType.BinaryInv);
                CvInvoke.GaussianBlur(gray, gray, new System.Drawing.Size(9, 9), 3);

                using (var contours = new VectorOfVectorOfPoint())
                {
                    CvInvoke.FindContours(gray,
                      contours,
                      null,
                      RetrType.List,
                      ChainApproxMethod.ChainApproxSimple);
                    for (int i = 0; i < contours.Size; i++)
                    {
                        using (VectorOfPoint approxContour = new VectorOfPoint())
                        {
                            double perimeter = CvInvoke.ArcLength(contours[i], true);
                            double k = 0.03;
                            //using 3% approximation accuracy
                            CvInvoke.ApproxPolyDP(contours[i], approxContour, perimeter * k, true);

                            //only consider contours with area greater than 900
                            if (CvInvoke.ContourArea(approxContour, false) > 900)
                            {
                                RotatedRect minRect = CvInvoke.MinAreaRect(contours[i]);//Гораздо точнее


                                Vector2 center = new Vector2(minRect.Center.X / bgraimg.ROI.Width, minRect.Center.Y / bgraimg.ROI.Height);
                                Vector2 minAreaRectSize = new Vector2(minRect.Size.Width / bgraimg.ROI.Width, minRect.Size.Height / bgraimg.ROI.Height);


                                found.Add(new RotatedRect(center, minAreaRectSize, minRect.Angle));

                                #region Debug
                                if (ShowDebugView)
                                {
                                    if (!debugPreview.gameObject.activeSelf)
                                    {
                                        debugPreview.gameObject.SetActive(true);
                                    }

                                    // Corners 0, 1 and 2 get circles of different shade or colour
                                    // so their order can be seen.
                                    System.Drawing.PointF[] pointsf = minRect.GetVertices();
                                    if (ShowGray)
                                    {
                                        Point[] points = Array.ConvertAll(pointsf, Point.Round);
                                        gray.Draw(points, new Gray(255), 2);

                                        gray.Draw(new CircleF(points[0], 3), new Gray(255), 2);
                                        gray.Draw(new CircleF(points[1], 3), new Gray(200), 2);
                                        gray.Draw(new CircleF(points[2], 3), new Gray(155), 2);
                                    }
                                    else
                                    {
                                        Point[] points = Array.ConvertAll(pointsf, Point.Round);
                                        bgraimg.Draw(points, new Bgra(255, 255, 0, 255), 2);

                                        bgraimg.Draw(new CircleF(points[0], 3), new Bgra(255, 0, 0, 255), 2);
                                        bgraimg.Draw(new CircleF(points[1], 3), new Bgra(0, 255, 0, 255), 2);
                                        bgraimg.Draw(new CircleF(points[2], 3), new Bgra(0, 0, 255, 255), 2);
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    if (found.Count > 0) res = found.ToArray();
                    #region Debug
                    // Unlike GetHand, the preview is refreshed whether or not anything was found.
                    if (ShowDebugView)
                    {
                        if (!debugPreview.gameObject.activeSelf)
                        {
                            debugPreview.gameObject.SetActive(true);
                        }

                        if (cvtex == null)
                        {
                            if (ShowGray)
                            {
                                cvtex = gray.ImageToTexture2D();
                            }
                            else
                            {
                                cvtex = bgraimg.ImageToTexture2D();
                            }
                            debugPreview.texture = cvtex;
                        }
                        else
                        {
                            if (ShowGray)
                            {
                                TextureConvert.ApplyImageToTexture2D(gray, cvtex);
                            }
                            else
                            {
                                TextureConvert.ApplyImageToTexture2D(bgraimg, cvtex);
                            }
                        }
                    }
                    else debugPreview.gameObject.SetActive(false);
                    #endregion
                }
            }
        }
        return res != null;
    }

    /// <summary>
    /// Subscribes or unsubscribes DrawCalibration only on a real change, so repeated calls do not
    /// add it twice; the line material is created once and kept.
    /// </summary>
    public void ShowCalibrationQuad(bool value)
    {
        if (ShowCalibrateQuad != value)
        {
            if (value)
            {
                if (LineMat == null)
                {
                    LineMat = new Material(Shader.Find("Chuvi/AlphaGrid"));
                }

                LineMat.color = UnityEngine.Color.white;

                Camera.onPostRender += DrawCalibration;
            }
            else Camera.onPostRender -= DrawCalibration;
        }
        ShowCalibrateQuad = value;
    }

    /// <summary>
    /// Both calibrate methods set AutoCalibrateFull through the property, which restarts the sweep
    /// from DepthDistance 50; they differ only in AutoCalibrateMin.
    /// </summary>
    public void CalibrateMinDepth()
    {
        AutoCalibrateMin = true;
        AutoCalibrateFull = true;
    }

    public void CalibrateMaxDepth()
    {
        AutoCalibrateMin = false;
        AutoCalibrateFull = true;
    }

    //Отрисовка квада для калибровки
    private void DrawCalibration(Camera cam)
    {
        // Runs after every camera renders, so it exits early when the quad is off.
        if (!ShowCalibrateQuad || LineMat == null) return;
        GL.PushMatrix();
        LineMat.SetPass(0);
        Vector3 pos = transform.position;

        // Draws a square outline in the XZ plane at the object's position; a scale of (2, 1, 2)
        // gives half extents of 16 and a 32-unit square. Negative scale from the invert flags only
        // swaps corners, so the square stays the same.
        Vector3 halfExtents = transform.localScale * (_CalibrateSample * .5f);

        Vector3 pos0 = new Vector3(-halfExtents.x, 0, halfExtents.z) + pos;
        Vector3 pos1 = new Vector3(halfExtents.x, 0, halfExtents.z) + pos;
        Vector3 pos2 = new Vector3(-halfExtents.x, 0, -halfExtents.z) + pos;
        Vector3 pos3 = new Vector3(halfExtents.x, 0, -halfExtents.z) + pos;
        GL.Begin(GL.LINES);
        GL.Color(UnityEngine.Color.white);
        GL.Vertex(pos0);
        GL.Vertex(pos1);

        GL.Vertex(pos1);
        GL.Vertex(pos3);

        GL.Vertex(pos3);
        GL.Vertex(pos2);

        GL.Vertex(pos2);
        GL.Vertex(pos0);
        GL.End();

        GL.PopMatrix();
    }
}
