/*
 * Holds one tracked hand: its UI rect, its trigger collider and the detection it was made from,
 * plus a removal flag that takes effect after half a second and two distance helpers.
 */
using Emgu.CV.Structure;
using UnityEngine;

public class HandInfo
{
    public RectTransform hand;
    public BoxCollider2D collider;

    public RotatedRect rotRect;

    private bool needDestroy;
    private float t;
    public bool NeedDestroy
    {
        get { return needDestroy && Time.time - t > 0.5f; }
        set { if (needDestroy != value) { t = Time.time; } needDestroy = value; }
    }

    /// <summary>
    /// Two positions are the same hand when they lie within maxDistance units, 20 by default.
    /// </summary>
    public bool IsThisHand(Vector2 pos, float maxDistance = 20)
    {
        return Vector2.Distance(hand.anchoredPosition, pos) < maxDistance;
    }

    /// <summary>
    /// Gives the distance from point to the line through origin along direction, assuming direction
    /// has length 1: origin (0,0), direction (1,0) and point (3,4) give 4.
    /// </summary>
    public static float GetDistPointToLine(Vector2 origin, Vector2 direction, Vector2 point)
    {
        var v = origin - point;
        return (v - Vector2.Dot(v, direction) * direction).magnitude;
    }
}
