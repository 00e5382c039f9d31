/*
 * Debug-view panel that shows or hides its own Graphic along with a child named Image. It also
 * passes calibration calls from UI controls on to the scene's DepthSourceViewNature, which is
 * looked up lazily and cached in kinectDataDepth. Each frame the panel switches its GameObject off
 * once that view's ShowDebugView is false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XMLSystem.Settings;
public class DebugPreview : MonoBehaviour
{
    #region Private Data
    #region Settings
    /// <summary>
    /// Cached depth view, null until Update or a forwarding method first looks it up.
    /// </summary>
    private DepthSourceViewNature kinectDataDepth;
    #endregion Settings
    #endregion Private Data

    #region Unity Calls
    /// <summary>
    /// The Graphic's enabled flag is the only state read, so the Image child follows it rather than
    /// being checked on its own.
    /// </summary>
    public void ToggleView()
    {
        if (GetComponent<Graphic>().enabled)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    private void Hide()
    {
        GetComponent<Graphic>().enabled = false;

        Transform image = transform.Find("Image");
        if (image != null)
        {
            image.gameObject.SetActive(false);
        }
    }

    private void Show()
    {
        GetComponent<Graphic>().enabled = true;

        Transform image = transform.Find("Image");
        if (image != null)
        {
            image.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        if(kinectDataDepth == null)
        {
            kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }
        // Deactivating the GameObject also stops Update, so the panel stays off until other code
        // activates it again.
        if (kinectDataDepth.ShowDebugView == false)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The lookup repeats on each call while nothing is cached; the four methods below use the same
    /// pattern.
    /// </summary>
    public void GroundInvertByX(bool invert) {
        if(kinectDataDepth == null)
        {
            kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }
        kinectDataDepth.GroundInvertByX(invert);
    }

    public void GroundInvertByY(bool invert) {
        if(kinectDataDepth == null)
        {
            kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }
        kinectDataDepth.GroundInvertByY(invert);
    }

    public void MinDepthCalibrate(bool up) {
        if(kinectDataDepth == null)
        {
            kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }
        kinectDataDepth.MinDepthCalibrate(up);
    }

    public void MaxDepthCalibrate(bool up) {
        if(kinectDataDepth == null)
        {
            kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }
        kinectDataDepth.MaxDepthCalibrate(up);
    }

    public void SaveDebugSetup() {
        if(kinectDataDepth == null)
        {
            kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        }
        kinectDataDepth.SaveDebugSetup();
    }

    public void ShowContours(bool value) {
    }

    public void VolkanoTreshold(float val)
    {
        Volcano volcano = FindObjectOfType<Volcano>();
        if (volcano != null)
        {
            // The slider float is truncated toward zero, so 3.7 becomes 3, and that integer is
            // also written to the settings.
            volcano.Threshold = (int)val;
            XMLSettings.SetValue("Volcano", "threshold", volcano.Threshold);
        }
    }

}
#endregion Unity Calls
