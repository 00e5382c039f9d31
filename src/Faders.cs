/*
 * Frames a rectangular visible area on a UI canvas: a container sized as a fraction of the root
 * canvas, plus four edge bars that cover the rest. OnEnable finds the child objects and restores
 * the size fractions and centre offset from the FADER settings section. When the setup panel is
 * shown, it also wires that panel's four sliders. Slider handlers resize or move the container,
 * store the value and save when AvtoSave is set. A flag makes Update reapply the stored fractions
 * on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using XMLSystem;
using UnityEngine.Events;
using XMLSystem.Settings;

public class Faders : MonoBehaviour
{
    /// <summary>
    /// When set, each slider change saves the settings at once; HideSetup saves regardless.
    /// </summary>
    public bool AvtoSave;
    private RectTransform l_rtr;
    private RectTransform r_rtr;
    private RectTransform t_rtr;
    private RectTransform b_rtr;

    private RectTransform rtr;
    private RectTransform parent_rtr;
    private GameObject setupPanel;
    private Slider slider_W;
    private Slider slider_H;
    private Slider slider_X;
    private Slider slider_Y;

    public RectTransform Container
    {
        get { return rtr; }
    }

    public bool IsInit { get; private set; }

    private void OnEnable()
    {
        // Ресайз для Canvas
        RectTransform container_rtr = GetComponent<RectTransform>();
        // Anchors stretched over the whole parent with zero size delta, so this object fills its
        // canvas.
        container_rtr.anchorMax = Vector2.one;
        container_rtr.anchorMin = Vector2.zero;
        container_rtr.sizeDelta = Vector2.zero;

        rtr = transform.Find("fade_container").GetComponent<RectTransform>();
        parent_rtr = GetTransformRoot();

        l_rtr = transform.Find("new_l_fade").GetComponent<RectTransform>();
        r_rtr = transform.Find("new_r_fade").GetComponent<RectTransform>();
        t_rtr = transform.Find("new_T_fade").GetComponent<RectTransform>();
        b_rtr = transform.Find("new_B_fade").GetComponent<RectTransform>();
        setupPanel = transform.Find("Setup").gameObject;
        slider_W = setupPanel.transform.Find("Slider_W").GetComponent<Slider>();
        slider_H = setupPanel.transform.Find("Slider_H").GetComponent<Slider>();
        slider_X = setupPanel.transform.Find("Slider_X").GetComponent<Slider>();
        slider_Y = setupPanel.transform.Find("Slider_Y").GetComponent<Slider>();

        float _slider_W = XMLSettings.GetValueWithAdd<float>("FADER", "slider_W", 1);
        float _slider_H = XMLSettings.GetValueWithAdd<float>("FADER", "slider_H", 1);

        setupPanel.transform.SetParent(transform.parent);
        // The stored centre offset is applied before SetFade, because the bar sizes depend on it.
        rtr.anchoredPosition = XMLSettings.GetValueWithAdd<Vector2>("FADER", "Center", rtr.anchoredPosition);
        setupPanel.transform.SetParent(transform);

        SetFade(_slider_W, _slider_H);
        if (setupPanel.activeSelf)
        {
            slider_W.value = XMLSettings.GetValueWithAdd<float>("FADER", "slider_W", 1);
            slider_H.value = XMLSettings.GetValueWithAdd<float>("FADER", "slider_H", 1);
            // Sliders X and Y hold the centre as a fraction of half the root width or height: x
            // 240 on a 1920-wide root gives 0.25.
            slider_X.value = XMLSettings.GetValueWithAdd<Vector2>("FADER", "Center", Vector2.zero).x/ (parent_rtr.rect.width / 2);
            slider_Y.value = XMLSettings.GetValueWithAdd<Vector2>("FADER", "Center", Vector2.zero).y/ (parent_rtr.rect.height / 2);

            // Listeners are added only when the panel is active, and on every enable; the ones
            // an earlier enable added are removed first, so each handler runs once.
            this.slider_W.onValueChanged.RemoveListener(OnChangeW);
            this.slider_H.onValueChanged.RemoveListener(OnChangeH);
            this.slider_X.onValueChanged.RemoveListener(OnChangeX);
            this.slider_Y.onValueChanged.RemoveListener(OnChangeY);
            this.slider_W.onValueChanged.AddListener(OnChangeW);
            this.slider_H.onValueChanged.AddListener(OnChangeH);
            this.slider_X.onValueChanged.AddListener(OnChangeX);
            this.slider_Y.onValueChanged.AddListener(OnChangeY);
        }

        IsInit = true;
    }

    /// <summary>
    /// Walks up from the parent to the topmost ancestor, whose RectTransform gives the full size
    /// the fade is measured against; the object must have a parent.
    /// </summary>
    RectTransform GetTransformRoot()
    {
        Transform t = transform.parent;
        while(t.parent!=null)
        {
            t = t.parent;
        }
        return t.GetComponent<RectTransform>();
    }

    void SetFade(float valueX, float valueY)
    {
        Vector2 rootSize = parent_rtr.sizeDelta;

        float xN = rootSize.x * valueX;
        float yN = rootSize.y * valueY;
        rtr.sizeDelta = new Vector2(xN, yN);

        // Example with root width 1920, valueX 0.5 and centre x 100: the container is 960 wide,
        // h_xN is 480, the left bar 580 and the right bar 380, so the bars meet the shifted
        // container.
        float h_xN = (rootSize.x - xN) / 2;
        float h_yN = (rootSize.y - yN) / 2;

        Vector2 l_rtr_back = l_rtr.sizeDelta;
        Vector2 r_rtr_back = r_rtr.sizeDelta;
        Vector2 t_rtr_back = t_rtr.sizeDelta;
        Vector2 b_rtr_back = b_rtr.sizeDelta;

        l_rtr_back.x = h_xN + rtr.anchoredPosition.x;
        r_rtr_back.x = h_xN - rtr.anchoredPosition.x;
        // As centre y rises, the top bar shrinks and the bottom bar grows, mirroring the left and
        // right rule.
        t_rtr_back.y = h_yN - rtr.anchoredPosition.y;
        b_rtr_back.y = h_yN + rtr.anchoredPosition.y;

        l_rtr.sizeDelta = l_rtr_back;
        r_rtr.sizeDelta = r_rtr_back;
        t_rtr.sizeDelta = t_rtr_back;
        b_rtr.sizeDelta = b_rtr_back;
    }

    public void UpdateFade()
    {
        // Reads with GetValue, relying on OnEnable having already read these keys with
        // GetValueWithAdd.
        float fade_x = XMLSettings.GetValue<float>("FADER", "slider_W");
        float fade_y = XMLSettings.GetValue<float>("FADER", "slider_H");
        SetFade(fade_x, fade_y);
    }

    /// <summary>
    /// Starts true, so the first Update reapplies the stored fractions after OnEnable.
    /// </summary>
    bool needUpdateFadeParam = true;

    private void Update()
    {
        if (needUpdateFadeParam)
        {
            UpdateFade();
            needUpdateFadeParam = false;
        }
    }

    void OnChangeW(float value)
    {
        // The new width is applied at once with the current height slider; the flag below makes
        // Update reapply the stored pair on the next frame.
        SetFade(value, slider_H.value);
        Debug.LogWarning("Set value: 'FADER/slider_W' " + value);
        XMLSettings.SetValue("FADER", "slider_W", value);
        if (AvtoSave)
        {
            XMLSettings.Save();
        }
        needUpdateFadeParam = true;
    }

    void OnChangeH(float value)
    {
        SetFade(slider_W.value, value);
        Debug.LogWarning("Set value: 'FADER/slider_H' " + value);
        XMLSettings.SetValue("FADER", "slider_H", value);
        if (AvtoSave)
        {
            XMLSettings.Save();
        }
        needUpdateFadeParam = true;
    }

    void OnChangeX(float value)
    {
        setupPanel.transform.SetParent(transform.parent);
        // The slider value is scaled back to pixels: 0.25 on a 1920-wide root moves the centre to
        // x 240.
        rtr.anchoredPosition = new Vector2(value*parent_rtr.rect.width /2, rtr.anchoredPosition.y);
        setupPanel.transform.SetParent(transform);
        // UpdateFade recomputes the bars around the new centre from the stored width and height
        // fractions.
        UpdateFade();
        // Center is stored as the whole anchored position, so an X change also rewrites the
        // current Y.
        XMLSettings.SetValue("FADER", "Center", rtr.anchoredPosition);
        if (AvtoSave)
        {
            XMLSettings.Save();
        }
        needUpdateFadeParam = true;
    }

    void OnChangeY(float value)
    {
        setupPanel.transform.SetParent(transform.parent);
        rtr.anchoredPosition = new Vector2(rtr.anchoredPosition.x, value*parent_rtr.rect.height /2); ;
        setupPanel.transform.SetParent(transform);
        UpdateFade();
        XMLSettings.SetValue("FADER", "Center", rtr.anchoredPosition);
        if (AvtoSave)
        {
            XMLSettings.Save();
        }
        needUpdateFadeParam = true;
    }

    public void HideSetup()
    {
        // Hiding is persisted under ShowSetupPanel and saved even when AvtoSave is off.
        setupPanel.SetActive(false);
        XMLSettings.SetValue("FADER", "ShowSetupPanel", false);
        XMLSettings.Save();
        needUpdateFadeParam = true;
    }
}
