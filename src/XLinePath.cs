using System;
using System.Collections.Generic;
using UnityEngine;
using XLinePathUtils;

/// <summary>
/// A line path; its sub-lines find it among their parents.
/// </summary>
public class XLinePath : MonoBehaviour
{
}

/// <summary>
/// A point of a line path. A smooth point bends the segments at it along its tangent.
/// </summary>
public class XLinePathPoint : MonoBehaviour
{
    public bool isSmooth;
    /// <summary>
    /// Handle direction times its share of the segment's chord, set by SetSmoothPoints.
    /// </summary>
    public Vector3 tangent;
}

/// <summary>
/// A run of points joined by segments; when closed, the last point joins the first.
/// </summary>
public class XLinePathSubLine : MonoBehaviour
{
    public bool IsClosed;
    public bool AvtoCorrectPivot;
    public bool Force2D;
    public string PointNamePrefix;
    public XLinePath parent;
    public XLinePathPoint[] points = new XLinePathPoint[0];
    public int parentPrecision = 10;
    protected XLinePathSegment[] _segments = new XLinePathSegment[0];
    protected float _length;
    protected bool recalcSegments = true;

    /// <summary>
    /// Total length of the segments; recalculated first when the line is dirty.
    /// </summary>
    public float length
    {
        get
        {
            if (recalcSegments) Recalculate();
            return _length;
        }
    }

    public void AddPoint(XLinePathPoint point)
    {
        AddPoints(new[] { point });
    }

    public void AddPoints(XLinePathPoint[] newPoints)
    {
        var list = new List<XLinePathPoint>(points);
        list.AddRange(newPoints);
        points = list.ToArray();
        SetDirty();
    }

    public void SetDirty()
    {
        recalcSegments = true;
    }

    public virtual void Init()
    {
        recalcSegments = true;
        Recalculate();
        if (AvtoCorrectPivot)
            CorrectPivot();
    }

    public virtual void Recalculate()
    {
        int count = points.Length < 2 ? 0 : IsClosed ? points.Length : points.Length - 1;
        _segments = new XLinePathSegment[count];
        _length = 0;
        for (int i = 0; i < count; i++)
        {
            _segments[i] = new XLinePathSegment(points[i], points[(i + 1) % points.Length]);
            _segments[i].SegmentPartsCount = parentPrecision;
            _segments[i].Recalculate(Force2D);
            _length += _segments[i].length;
        }
        recalcSegments = false;
    }

    /// <summary>
    /// Moves the pivot to the centre of the points; the points keep their world positions.
    /// </summary>
    public void CorrectPivot()
    {
        if (points.Length == 0)
            return;
        var world = Array.ConvertAll(points, p => p.transform.position);
        Vector3 center = Vector3.zero;
        foreach (var p in world)
            center += p;
        transform.position = center / points.Length;
        for (int i = 0; i < points.Length; i++)
            points[i].transform.position = world[i];
    }

    /// <summary>
    /// Gives each smooth point a tangent along the line from its previous to its next point, its
    /// handles reaching chord / smooth into each segment, then re-measures the segments.
    /// </summary>
    public void SetSmoothPoints(float smooth)
    {
        int n = points.Length;
        for (int i = 0; i < n; i++)
        {
            if (!points[i].isSmooth)
                continue;
            var prev = i > 0 ? points[i - 1] : IsClosed ? points[n - 1] : points[i];
            var next = i < n - 1 ? points[i + 1] : IsClosed ? points[0] : points[i];
            points[i].tangent = (next.transform.position - prev.transform.position).normalized / smooth;
        }
        _length = 0;
        foreach (var segment in _segments)
        {
            segment.Recalculate(Force2D);
            _length += segment.length;
        }
    }
}

namespace XLinePathUtils
{
    /// <summary>
    /// A cubic Bézier curve from a to b; a smooth end point pulls it along the point's tangent.
    /// Its length is measured over SegmentPartsCount straight parts.
    /// </summary>
    public class XLinePathSegment
    {
        public XLinePathPoint a;
        public XLinePathPoint b;
        public int SegmentPartsCount = 10;
        public float length;

        public XLinePathSegment(XLinePathPoint a, XLinePathPoint b)
        {
            this.a = a;
            this.b = b;
        }

        /// <summary>
        /// force2D lays the curve on the ground plane (y = 0).
        /// </summary>
        public void Recalculate(bool force2D)
        {
            Vector3 p0 = a.transform.position;
            Vector3 p3 = b.transform.position;
            float chord = Vector3.Distance(p0, p3);
            Vector3 p1 = p0 + (a.isSmooth ? a.tangent * chord : Vector3.zero);
            Vector3 p2 = p3 - (b.isSmooth ? b.tangent * chord : Vector3.zero);
            if (force2D)
            {
                p0.y = p1.y = p2.y = p3.y = 0;
            }
            int parts = Mathf.Max(1, SegmentPartsCount);
            Vector3 last = p0;
            length = 0;
            for (int i = 1; i <= parts; i++)
            {
                float t = (float)i / parts;
                float u = 1 - t;
                Vector3 p = u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
                length += Vector3.Distance(last, p);
                last = p;
            }
        }
    }
}
