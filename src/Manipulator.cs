/*
 * Draws a rectangle outline around the object after each camera render and tracks whether the
 * object moved since the last check. OnEnable hooks the drawing into Camera.onPostRender, and
 * OnDisable or OnDestroy unhooks it. Update raises a flag that the PositionChanged getter clears
 * on each read.
 */
using UnityEngine;
using XMLSystem.Xml;
using XMLSystem.Helpers;
using XMLSystem.Settings;

public class Manipulator : MonoBehaviour
{

    /// <summary>
    /// Static, so it hides or shows the outline of every instance at once.
    /// </summary>
    public static bool IsShowManip = true;
    public bool isSelected = false;
    Material LineMat;
    bool positionChanged = true;
    public bool PositionChanged
    {
        get
        {
            // This is a read-once flag: the first reader after a move gets true and clears it. It
            // starts true, so the first read reports a change.
            var r = positionChanged;
            positionChanged = false;
            return r;
        }
    }
    Vector3 oldPos = new Vector3();

    void OnEnable()
    {
        if (null == LineMat)
        {
            LineMat = new Material(Shader.Find("Chuvi/AlphaGrid"));
        }
        Camera.onPostRender += OnCameraRender;
        LineMat.color = Color.green;
    }

    void Update()
    {
        if (oldPos != transform.position)
        {
            positionChanged = true;
            oldPos = transform.position;
        }
        
    }

    private void OnCameraRender(Camera current)
    {
        if(!IsShowManip || LineMat==null)
        {
            return;
        }
        LineMat.color = isSelected ? Color.yellow : Color.green;
        GL.PushMatrix();
        LineMat.SetPass(0);
        var center = transform.position;
        // Half the scale gives the corner offsets. A scale of (2, 1) at the origin yields corners
        // at (±1, ±0.5), and z comes from the position only.
        var corner = transform.localScale * 0.5f;
        Vector3 stLeftUp = new Vector3(-corner.x, corner.y, 0) + center;
        Vector3 stRightUp = new Vector3(corner.x, corner.y, 0) + center;
        Vector3 stLeftDown = new Vector3(-corner.x, -corner.y, 0) + center;
        Vector3 stRightDown = new Vector3(corner.x, -corner.y, 0) + center;
        // GL.LINES joins vertices in pairs, so the eight vertices below make the four edges.
        GL.Begin(GL.LINES);
        GL.Color(Color.white);
        GL.Vertex(stLeftUp);
        GL.Vertex(stRightUp);
        GL.Vertex(stRightUp);
        GL.Vertex(stRightDown);
        GL.Vertex(stRightDown);
        GL.Vertex(stLeftDown);
        GL.Vertex(stLeftDown);
        GL.Vertex(stLeftUp);
        GL.End();
        GL.PopMatrix();
    }

    void OnDisable()
    {
        Camera.onPostRender -= OnCameraRender;
    }

    void OnDestroy()
    {
        Camera.onPostRender -= OnCameraRender;
        Destroy(LineMat);
    }
}
