using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMLSystem.Settings;
/// <summary>
/// Calibration scene: sensor height (MaxDepth), sand height (MaxDepth - MinDepth) and the volcano
/// ROI, saved to XML settings.
/// </summary>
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
    private Vector2 ps, pe;
    private bool isinit;
    /// <summary>
    /// Falls back to the current span when the field text does not parse.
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
        rtr = kinectDataDepth.debugPreview.GetComponent<RectTransform>();

        MaxDepth = XMLSettings.GetValueWithAdd("KINECTDATA", "MaxDepth", 150f);
        MinDepth = XMLSettings.GetValueWithAdd("KINECTDATA", "MinDepth", 140f);

        // Defaults 150 and 140 give a sand height of 10.
        ifield_KinectSandHeight.text = (MaxDepth - MinDepth).ToString();
        ifield_KinectHeight.text = MaxDepth.ToString();

        // Waits for the depth view to come up before the ROI is pushed to it.
        yield return new WaitForSeconds(.5f);
        yield return new WaitWhile(() => !kinectDataDepth.gameObject.activeInHierarchy);

        var seroi = XMLSettings.GetValueWithAdd("Volcano", "roi", new Rect(0f, 0f, 0f, 0f));
        // The stored ROI is in 512x424 depth pixels; ps/pe hold it normalised to 0..1.
        ps = new Vector2(seroi.min.x / 512f, seroi.min.y / 424f);
        pe = new Vector2(seroi.max.x / 512f, seroi.max.y / 424f);

        kinectDataDepth.ShowDebugView = true;
        kinectDataDepth.ShowGray = false;

        isinit = true;
    }

    /// <summary>
    /// Pushes the ROI every frame, so the drag shows live; min/max lets the drag go in any
    /// direction.
    /// </summary>
    void Update() {
        if (!isinit)
            return;

        Vector2 p = new Vector2(Mathf.Min(ps.x, pe.x) * 512f,
            Mathf.Min(ps.y, pe.y) * 424f);
        Vector2 e = new Vector2(Mathf.Max(ps.x, pe.x) * 512f,
            Mathf.Max(ps.y, pe.y) * 424f);

        SetROI(p, e);
    }
    private void SetROI(Vector2 _ps, Vector2 _pe) {
        isSetROI = true;
        var r = Rect.MinMaxRect(_ps.x, _ps.y, _pe.x, _pe.y);
        kinectDataDepth.ROI = r;
        isSetROI = false;
    }
    #endregion Unity Calls

    #region Kinect Settings
    /// <summary>
    /// Keeps the sand height: with 150/140 and input 160, MinDepth becomes 150.
    /// </summary>
    public void SetKinectHeight(string text) {
        float val;
        if (float.TryParse(text, out val)) {
            MaxDepth = val;
            MinDepth = MaxDepth - GetKinectSandHeight();

            XMLSettings.SetValue("KINECTDATA", "MaxDepth", MaxDepth);
            XMLSettings.SetValue("KINECTDATA", "MinDepth", MinDepth);
        }

        // Applied even when parsing fails, re-sending the current values.
        kinectDataDepth.MaxDepth = MaxDepth;
        kinectDataDepth.MinDepth = MinDepth;
        kinectDataDepth.DepthDistance = MinDepth;
        kinectDataDepth.DepthSize = MaxDepth - MinDepth;
    }

    public void IncreaseKinectHeight(InputField ifield) {
        float val;
        if (float.TryParse(ifield.text, out val)) {
            // Both ends move by 1, so the sand height stays unchanged.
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
            // Only MinDepth moves; the sensor height is kept.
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
            // The span becomes the field value + 1, measured down from MaxDepth.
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
    /// <summary>
    /// Converts the pointer to 0..1 of the preview rect; adding half the size assumes a centred
    /// pivot.
    /// </summary>
    public void BeginDrag(BaseEventData point) {
        var pointer = point as PointerEventData;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rtr, pointer.position, null, out ps);
        ps.x += rtr.rect.width / 2;
        ps.y += rtr.rect.height / 2;
        ps = new Vector2(ps.x / rtr.rect.width, ps.y / rtr.rect.height);
    }
    public void Drag(BaseEventData point) {
        var pointer = point as PointerEventData;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rtr, pointer.position, null, out pe);
        pe.x += rtr.rect.width / 2;
        pe.y += rtr.rect.height / 2;
        pe = new Vector2(pe.x / rtr.rect.width, pe.y / rtr.rect.height);
    }
    /// <summary>
    /// Only the drag end is persisted; the frames in between only update the live ROI.
    /// </summary>
    public void EndDrag(BaseEventData point) {
        Vector2 p = new Vector2(Mathf.Min(ps.x, pe.x) * 512f,
            Mathf.Min(ps.y, pe.y) * 424f);
        Vector2 e = new Vector2(Mathf.Max(ps.x, pe.x) * 512f,
            Mathf.Max(ps.y, pe.y) * 424f);

        XMLSettings.SetValue("Volcano", "roi", Rect.MinMaxRect(p.x, p.y, e.x, e.y), false, true);
        SetROI(p, e);
    }
    public void SetRoiPoints(Vector2 _ps, Vector2 _pe) {
        // Expects depth-pixel coordinates (512x424) and stores them normalised.
        ps = new Vector2(_ps.x / 512f, _ps.y / 424f);
        pe = new Vector2(_pe.x / 512f, _pe.y / 424f);
    }
    #endregion Drag
    public void VolcanoOffsetX(float value) {
        var vo = volcano.offset;
        vo.x = value;
        volcano.offset = vo;

        XMLSettings.SetValue("Volcano", "offset", vo);
    }
    public void VolcanoOffsetY(float value) {
        var vo = volcano.offset;
        // The Y slider drives offset.z, the horizontal axis in world space.
        vo.z = value;
        volcano.offset = vo;

        XMLSettings.SetValue("Volcano", "offset", vo);
    }
    public void VolcanoThreshold(float value) {
        volcano.threshold = (int)value;

        XMLSettings.SetValue("Volcano", "threshold", (int)value);
    }
    public void ShowFullXML() {
        ifield_FullXML.text = XMLSettings.XML.ToString();
    }
    /// <summary>
    /// Settings are saved to disk only here; leaving the scene by other means keeps the changes in
    /// memory only.
    /// </summary>
    public void GoToMenu() {
        XMLSettings.Save();

        SceneManager.LoadScene("Menu");
    }
}
