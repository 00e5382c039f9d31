/*
 * Abstract base for spawners that pick positions from the depth view's GridPoints. Start waits for
 * VisibleArea to initialise plus one more second, then runs RecalculateRespawnPoints. That
 * coroutine projects every Step-th grid point to the screen and keeps the indices inside the
 * visible area and, unless type is FullScreen, inside the border strips or corner boxes. After a
 * further fixed-update wait Start calls the subclass's Started, and the lookup methods map stored
 * indices back to world space.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SpawnerBehaviour : MonoBehaviour {
    //Settings
    public enum UpdateFrequency { Alvays, OnStart }
    /// <summary>
    /// OnStart computes spawn points once; Alvays recomputes them every WaitTimeUpdate seconds
    /// until OnDestroy.
    /// </summary>
    public UpdateFrequency updateFrequency = UpdateFrequency.OnStart;

    /// <summary>
    /// Screen rect with a bottom-left origin, as built by RectTransformToScreenSpace.
    /// </summary>
    public Rect VisibleAreaScreenRect { get => RectTransformToScreenSpace(VisibleArea.Container); }
    public Faders VisibleArea;

    public float WaitTimeUpdate = 1f;
    /// <summary>
    /// Stride through GridPoints: 10 samples indices 0, 10, 20 and so on.
    /// </summary>
    public int Step = 10;
    public enum SpawnerType { Border, FullScreen, AllCorners }
    public SpawnerType type;

    protected DepthSourceViewNature kinectDataDepth;
    /// <summary>
    /// Holds indices into GridPoints, not positions, and is replaced as a whole array on each pass.
    /// </summary>
    protected int[] spawnPoints;
    /// <summary>
    /// Screen-space zones rebuilt on each pass; FullScreen neither sets nor uses them.
    /// </summary>
    protected Rect r1, r2, r3, r4;
    protected Vector2 screenBorderOffset;
    protected bool isRunning;

    protected virtual IEnumerator Start() {
        BeforeStart();
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        yield return new WaitWhile(() => !VisibleArea.IsInit);

        yield return new WaitForSeconds(1f);

        isRunning = true;
        // isRunning must already be true here, or the loop exits at once.
        StartCoroutine(RecalculateRespawnPoints());

        yield return new WaitForFixedUpdate();

        Started();
    }

    protected virtual void BeforeStart() { }

    protected virtual void OnDestroy()
    {
        isRunning = false;
    }

    private IEnumerator RecalculateRespawnPoints()
    {
        while (isRunning)
        {
            List<int> points = new List<int>();

            var rect = RectTransformToScreenSpace(VisibleArea.Container);
            // Zones are a seventh of the width and a sixth of the height thick: a 700x600 rect
            // gives 100x100 pixels.
            screenBorderOffset = new Vector2(rect.width / 7f, rect.height / 6f);

            if (type == SpawnerType.Border)
            {
                // r1 is the bottom strip, r2 the left, r3 the right and r4 the top.
                r1 = new Rect(rect.x, rect.y, rect.width, screenBorderOffset.y);
                r2 = new Rect(rect.x, rect.y, screenBorderOffset.x, rect.height);
                r3 = new Rect(rect.x + rect.width - screenBorderOffset.x, rect.y, screenBorderOffset.x, rect.height);
                r4 = new Rect(rect.x, rect.y + rect.height - screenBorderOffset.y, rect.width, screenBorderOffset.y);
            }
            else if (type == SpawnerType.AllCorners)
            {
                // Corner boxes: bottom-left, bottom-right, top-left, top-right.
                r1 = new Rect(rect.x, rect.y, screenBorderOffset.x, screenBorderOffset.y);
                r2 = new Rect(rect.x + rect.width - screenBorderOffset.x, rect.y, screenBorderOffset.x, screenBorderOffset.y);
                r3 = new Rect(rect.x, rect.y + rect.height - screenBorderOffset.y, screenBorderOffset.x, screenBorderOffset.y);
                r4 = new Rect(rect.x + rect.width - screenBorderOffset.x, rect.y + rect.height - screenBorderOffset.y, screenBorderOffset.x, screenBorderOffset.y);
            }

            for (int i = 0; i < kinectDataDepth.GridPoints.Length; i += Step)
            {
                Vector3 worldPosition = kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[i]);

                var screenSpace = Camera.main.WorldToScreenPoint(worldPosition);

                if (RectTransformUtility.RectangleContainsScreenPoint(VisibleArea.Container, (Vector2)screenSpace))
                {
                    if(type != SpawnerType.FullScreen)
                    {
                        // Rect.Contains with a Vector3 tests only x and y, ignoring projected
                        // depth.
                        if(r1.Contains(screenSpace) || r2.Contains(screenSpace) || r3.Contains(screenSpace) || r4.Contains(screenSpace))
                        {
                            points.Add(i);
                        }
                    }
                    else
                    {
                        points.Add(i);
                    }
                }
            }

            spawnPoints = points.ToArray();
            yield return new WaitForSeconds(WaitTimeUpdate);
            // The wait comes before this check, so OnStart still pauses WaitTimeUpdate seconds
            // before the coroutine ends.
            if (updateFrequency == UpdateFrequency.OnStart) break;
        }
    }

    /// <summary>
    /// Converts to a bottom-left-origin screen rect, as WorldToScreenPoint gives, shifting by the
    /// pivot.
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform) {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Rect rect = new Rect(transform.position.x, transform.position.y, size.x, size.y);
        // A centred pivot on a 200x100 rect at (300,200) gives x 200 and y 150.
        rect.x -= transform.pivot.x * size.x;
        rect.y -= transform.pivot.y * size.y;
        return rect;
    }

    public Vector2 RandomPointInVisibleAreaScreenRect() {
        var rect = VisibleAreaScreenRect;
        var worldRectMax = Camera.main.ScreenToWorldPoint(rect.min);
        var worldRectMin = Camera.main.ScreenToWorldPoint(rect.max);

        // The projected corners may come out swapped, so min and max are taken per axis before
        // sampling.
        var minX = Mathf.Min(worldRectMax.x, worldRectMin.x);
        var maxX = Mathf.Max(worldRectMax.x, worldRectMin.x);
        var minZ = Mathf.Min(worldRectMax.z, worldRectMin.z);
        var maxZ = Mathf.Max(worldRectMax.z, worldRectMin.z);

        worldRectMax = new Vector3(minX, 0f, minZ);
        worldRectMin = new Vector3(maxX, 0f, maxZ);

        var x = UnityEngine.Random.Range(worldRectMax.x, worldRectMin.x);
        var y = UnityEngine.Random.Range(worldRectMax.z, worldRectMin.z);

        // The y component holds the world z coordinate.
        return new Vector2(x, y);
    }

    public Vector3 RandomPointInSpawnerPoints()
    {
        // Picks a random stored index, where the int overload excludes the upper bound, and
        // converts that grid point to world space.
        return kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)]]);
    }

    public Vector3 GetSpawnerPoint(int index)
    {
        return kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[spawnPoints[index]]);
    }

    public Vector3 GetGridPoint(int index)
    {
        return kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[index]);
    }

    protected virtual void OnDrawGizmos() {
        if (kinectDataDepth == null || kinectDataDepth.GridPoints == null || !isRunning) return;

        var previousColor = Gizmos.color;
        Gizmos.color = Color.yellow;
        if (spawnPoints != null)
        {
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                var p = kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[spawnPoints[i]]);
                // The first spawn point is drawn red and the rest yellow.
                if (i == 0) Gizmos.color = Color.red;
                Gizmos.DrawSphere(p, 1f);
                Gizmos.color = Color.yellow;
            }
        }

        Gizmos.color = previousColor;
    }

    protected abstract void Started();
}
