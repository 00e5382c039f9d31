/*
 * Loads camera offsets, aspect and a fade toggle from the ProjectorSetting group at Start, adding
 * the current values there as defaults. It records each camera's starting local position and then
 * reapplies offset and aspect every frame, so edits to the fields show at once. Save writes all
 * four values back.
 */
using UnityEngine;
using XMLSystem.Settings;

/// <summary>
/// Projector cameras: x_offset and y_offset shift them from their places in the scene, aspect sets their
/// aspect (at first their own). The values live in the ProjectorSetting group.
/// </summary>
public class CamerasController : MonoBehaviour
{
    public Camera[] cameras;
    public float x_offset = 0f;
    public float y_offset = 0f;
    public float aspect;
    public bool toggleFade = true;
    Vector3[] startPositions;

    void Start()
    {
        x_offset = XMLSettings.GetValueWithAdd("ProjectorSetting", "cameras.x_offset", x_offset);
        y_offset = XMLSettings.GetValueWithAdd("ProjectorSetting", "cameras.y_offset", y_offset);
        // The default aspect comes from the first camera, so an empty cameras array throws here.
        aspect = XMLSettings.GetValueWithAdd("ProjectorSetting", "cameras.aspect", cameras[0].aspect);
        toggleFade = XMLSettings.GetValueWithAdd("ProjectorSetting", "cameras.toggleFade", toggleFade);
        startPositions = new Vector3[cameras.Length];
        for (int i = 0; i < cameras.Length; i++)
            startPositions[i] = cameras[i].transform.localPosition;
        Apply();
    }

    void Update()
    {
        Apply();
    }

    void Apply()
    {
        for (int i = 0; i < cameras.Length; i++)
        {
            // Offsets are added to the recorded start positions, not to the current ones, so
            // applying every frame does not pile up: with x_offset 0.5 a camera stays 0.5 right of
            // where it began.
            cameras[i].transform.localPosition = startPositions[i] + new Vector3(x_offset, y_offset, 0f);
            cameras[i].aspect = aspect;
        }
    }

    public void Save()
    {
        XMLSettings.SetValue("ProjectorSetting", "cameras.x_offset", x_offset);
        XMLSettings.SetValue("ProjectorSetting", "cameras.y_offset", y_offset);
        XMLSettings.SetValue("ProjectorSetting", "cameras.aspect", aspect);
        XMLSettings.SetValue("ProjectorSetting", "cameras.toggleFade", toggleFade);
        XMLSettings.Save();
    }
}
