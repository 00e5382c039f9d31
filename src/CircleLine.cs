/*
 * Builds a closed circular path from exactly four smooth child points, set 90 degrees apart on the
 * local XZ plane at distance _radius. Recalculate removes extra children, then creates or moves
 * the four points. It then rebuilds four segments that join each point to the next, sums their
 * lengths into _length, and smooths the points. Init marks the segments for rebuilding and runs
 * Recalculate, then corrects the pivot when AvtoCorrectPivot is set.
 */
using UnityEngine;
using XLinePathUtils;

/// <summary>
/// Class of XLinePath submodule Circle
/// </summary>
[AddComponentMenu("Chuvi/Line/Circle")]
public class CircleLine : XLinePathSubLine
{
    [SerializeField] float _radius = 1;

    /// <summary>
    /// Circle radius
    /// </summary>
    public float Radius
    {
        get
        {
            return _radius;
        }
        set
        {
            // SetDirty is called only on a real change, so assigning the current radius again does
            // nothing more.
            if (_radius != value)
            {
                _radius = value;

                SetDirty();
            }
            else
                _radius = value;
        }
    }


    public override void Init()
    {
        IsClosed = true;
        // Segments start empty here and are rebuilt by the Recalculate call below.
        _segments = new XLinePathSegment[0];
        recalcSegments = true;
        Recalculate();
        if (AvtoCorrectPivot)
            CorrectPivot();
    }

    public override void Recalculate()
    {
        IsClosed = true;

        if (parent == null)
            parent = GetComponentInParent<XLinePath>();


        //Delete extra
        points = GetComponentsInChildren<XLinePathPoint>();
        // Children past the fourth are destroyed, but points still holds the old array, so the
        // length check below sees more than four and the first four are moved instead of
        // recreated.
        if (points.Length > 4)
        {
            for (int i = 4; i < points.Length; i++)
                DestroyImmediate(points[i].gameObject);
        }
        //Values
        float stepDegrees = 90;

        //Create
        if (points.Length < 4)
            for (int i = 0; i < 4; i++)
            {

                GameObject pointObject = new GameObject("Point_" + i, typeof(XLinePathPoint));
                pointObject.transform.SetParent(transform);

                pointObject.transform.localScale = Vector3.one;
                // Point i sits 90*i degrees from local +Z toward +X; for radius 2 the points are
                // (0,0,2), (2,0,0), (0,0,-2) and (-2,0,0).
                pointObject.transform.localPosition = new Vector3(Mathf.Sin(stepDegrees * Mathf.Deg2Rad * i) * _radius, 0, Mathf.Cos(stepDegrees * Mathf.Deg2Rad * i) * _radius);

                pointObject.GetComponent<XLinePathPoint>().isSmooth = true;

            }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                points[i].transform.localPosition = new Vector3(Mathf.Sin(stepDegrees * Mathf.Deg2Rad * i) * _radius, 0, Mathf.Cos(stepDegrees * Mathf.Deg2Rad * i) * _radius);
                points[i].isSmooth = true;
            }
        }
        // Reads the children again so that newly created points are included.
        points = GetComponentsInChildren<XLinePathPoint>();


        _length = 0;
        _segments = new XLinePathSegment[4];
        for (int i = 0; i < _segments.Length; i++)
        {
            if (!string.IsNullOrEmpty(PointNamePrefix))
                points[i].name = PointNamePrefix + i;

            // With four points, segment 3 runs from point 3 back to point 0, which closes the
            // circle.
            _segments[i] = new XLinePathSegment(points[i], i + 1 < points.Length ? points[i + 1] : points[0]);
            // Each segment is split into parentPrecision parts before its length is computed.
            _segments[i].SegmentPartsCount = parentPrecision;
            _segments[i].Recalculate(Force2D);
            _length += _segments[i].length;
        }

        SetSmoothPoints(2.5f);
        recalcSegments = false;
    }
}
