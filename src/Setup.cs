/*
 * Calibration screen for the depth sensor and volcano. It keeps MaxDepth and MinDepth, with sand
 * height as their difference, writes each change to XMLSettings and pushes it to
 * DepthSourceViewNature. A region of interest dragged on the debug preview is kept normalised in
 * roiStart/roiEnd and applied every frame once the Start coroutine sets isinit. Ending a drag
 * saves it in 512x424 pixels, and GoToMenu saves the settings before loading the Menu scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMLSystem.Settings;
public class Setup : MonoBehaviour {
    #region Properties
    public bool isSetROI { get; private set; } = false;
    #endregion Properties
    #region Settings
    public DepthSourceViewNature kinectDataDepth;
    public InputField ifield_KinectHeight;
    public InputField ifield_KinectSandHeight;
    public InputField ifield_FullXML;
    public Volcano volcano;
    private float MaxDepth;
    private float MinDepth;
    private RectTransform rtr;
    private Vector2 roiStart, roiEnd;
    private bool isinit;
    /// <summary>
    /// Returns MaxDepth - MinDepth when the field text does not parse as a float.
    /// </summary>
    private float GetKinectSandHeight() {
        float h;
        if (float.TryParse(ifield_KinectSandHeight.text, out h))
            return h;
        return this.MaxDepth - this.MinDepth;
    }
    #endregion Settings

    #region Unity Calls
    private IEnumerator Start() {
        // Drag positions are measured in this preview RectTransform's space.
        rtr = kinectDataDepth.debugPreview.GetComponent<RectTransform>();

        // 150 and 140 are the fallbacks for missing keys, giving a sand height of 10.
        MaxDepth = XMLSettings.GetValueWithAdd("KINECTDATA", "MaxDepth", 150f);
        MinDepth = XMLSettings.GetValueWithAdd("KINECTDATA", "MinDepth", 140f);

        ifield_KinectSandHeight.text = (MaxDepth - MinDepth).ToString();
        ifield_KinectHeight.text = MaxDepth.ToString();

        // Waits half a second and then until the depth view's GameObject is active before reading
        // the ROI and enabling the debug view.
        yield return new WaitForSeconds(.5f);
        yield return new WaitWhile(() => !kinectDataDepth.gameObject.activeInHierarchy);

        var savedRoi = XMLSettings.GetValueWithAdd("Volcano", "roi", new Rect(0f, 0f, 0f, 0f));
        // The stored ROI is in 512x424 depth pixels; roiStart/roiEnd hold it normalised to 0..1.
        roiStart = new Vector2(savedRoi.min.x / 512f, savedRoi.min.y / 424f);
        roiEnd = new Vector2(savedRoi.max.x / 512f, savedRoi.max.y / 424f);

        kinectDataDepth.ShowDebugView = true;
        kinectDataDepth.ShowGray = false;

        isinit = true;
    }

    void Update() {
        if (!isinit)
            return;

        // Taking min/max per axis keeps the rect valid whichever way the drag went; start
        // (0.75,0.5) and end (0.25,1) give min (128,212) and max (384,424).
        Vector2 min = new Vector2(Mathf.Min(roiStart.x, roiEnd.x) * 512f,
            Mathf.Min(roiStart.y, roiEnd.y) * 424f);
        Vector2 max = new Vector2(Mathf.Max(roiStart.x, roiEnd.x) * 512f,
            Mathf.Max(roiStart.y, roiEnd.y) * 424f);

        SetROI(min, max);
    }
    private void SetROI(Vector2 start, Vector2 end) {
        isSetROI = true;
        kinectDataDepth.ROI = Rect.MinMaxRect(start.x, start.y, end.x, end.y);
        isSetROI = false;
    }
    #endregion Unity Calls

    #region Kinect Settings
    public void SetKinectHeight(string text) {
        float val;
        if (float.TryParse(text, out val)) {
            MaxDepth = val;
            // The sand height stays fixed: MaxDepth 160 with sand height 10 gives MinDepth 150.
            MinDepth = MaxDepth - GetKinectSandHeight();

            XMLSettings.SetValue("KINECTDATA", "MaxDepth", MaxDepth);
            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        // These run even when parsing fails, so the depth view is refreshed with the unchanged
        // values.
        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    public void IncreaseKinectHeight(InputField ifield) {
        float val;
        if (float.TryParse(ifield.text, out val)) {
            // Both bounds move by one, so when the field shows MaxDepth the sand height is kept:
            // 150/140 becomes 151/141.
            MaxDepth = val + 1;
            MinDepth = (MinDepth + 1);

            XMLSettings.SetValue("KINECTDATA", "MaxDepth", MaxDepth);
            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        ifield.text = MaxDepth.ToString();
        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    public void DecreaseKinectHeight(InputField ifield) {
        float val;
        if (float.TryParse(ifield.text, out val)) {
            MaxDepth = val - 1;
            MinDepth = (MinDepth - 1);

            XMLSettings.SetValue("KINECTDATA", "MaxDepth", MaxDepth);
            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        ifield.text = MaxDepth.ToString();
        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    public void SetKinectSandHeight(string text) {
        float val;
        if (float.TryParse(text, out val)) {
            // Only MinDepth moves: MaxDepth 150 with sand height 12 gives 138.
            MinDepth = MaxDepth - val;

            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    public void IncreaseKinectSandHeight(InputField ifield) {
        float val;
        if (float.TryParse(ifield.text, out val)) {
            // Field 10 with MaxDepth 150 gives MinDepth 139, and the field then shows 11.
            MinDepth = MaxDepth - (val + 1);

            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        ifield.text = (MaxDepth - MinDepth).ToString();
        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    public void DecreaseKinectSandHeight(InputField ifield) {
        float val;
        if (float.TryParse(ifield.text, out val)) {
            MinDepth = MaxDepth - (val - 1);

            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        ifield.text = (MaxDepth - MinDepth).ToString();
        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    #endregion Kinect Settings

    #region Drag
    public void BeginDrag(BaseEventData point) {
        var pointer = point as PointerEventData;
        // A null camera matches a screen-space overlay canvas; the local point comes out relative
        // to the pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rtr, pointer.position, null, out roiStart);
        // With a centred pivot this shifts the point into 0..width and 0..height, and the division
        // then normalises it: local (-256,-212) on a 512x424 rect becomes (0,0).
        roiStart.x += rtr.rect.width / 2;
        roiStart.y += rtr.rect.height / 2;
        roiStart = new Vector2(roiStart.x / rtr.rect.width, roiStart.y / rtr.rect.height);
    }
    public void Drag(BaseEventData point) {
        var pointer = point as PointerEventData;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rtr, pointer.position, null, out roiEnd);
        roiEnd.x += rtr.rect.width / 2;
        roiEnd.y += rtr.rect.height / 2;
        roiEnd = new Vector2(roiEnd.x / rtr.rect.width, roiEnd.y / rtr.rect.height);
    }
    public void EndDrag(BaseEventData point) {
        Vector2 min = new Vector2(Mathf.Min(roiStart.x, roiEnd.x) * 512f,
            Mathf.Min(roiStart.y, roiEnd.y) * 424f);
        Vector2 max = new Vector2(Mathf.Max(roiStart.x, roiEnd.x) * 512f,
            Mathf.Max(roiStart.y, roiEnd.y) * 424f);

        // Saved in depth pixels, the units Start divides back to 0..1.
        XMLSettings.SetValue("Volcano", "roi", Rect.MinMaxRect(min.x, min.y, max.x, max.y), false, true);
        SetROI(min, max);
    }
    /// <summary>
    /// Takes depth-pixel points and stores them normalised; Update applies them on the next frame.
    /// </summary>
    public void SetRoiPoints(Vector2 start, Vector2 end) {
        roiStart = new Vector2(start.x / 512f, start.y / 424f);
        roiEnd = new Vector2(end.x / 512f, end.y / 424f);
    }
    #endregion Drag
    public void VolcanoOffsetX(float value) {
        var offset = volcano.offset;
        offset.x = value;
        volcano.offset = offset;

        XMLSettings.SetValue("Volcano", "offset", offset);
    }
    public void VolcanoOffsetY(float value) {
        var offset = volcano.offset;
        // The Y control moves the volcano along its z axis.
        offset.z = value;
        volcano.offset = offset;

        XMLSettings.SetValue("Volcano", "offset", offset);
    }
    public void VolcanoThreshold(float value) {
        // The slider value is truncated, so 4.9 becomes 4.
        volcano.threshold = (int)value;

        XMLSettings.SetValue("Volcano", "threshold", (int)value);
    }
    public void ShowFullXML() {
        ifield_FullXML.text = XMLSettings.XML.ToString();
    }
    public void GoToMenu() {
        XMLSettings.Save();

        SceneManager.LoadScene("Menu");
    }
}
