/*
 * Spawns up to MaxCountTanks tanks at the edges of the visible play area and keeps giving them
 * random targets. Start loads the settings and sizes the tank slots, then waits for VisibleArea to
 * initialise. It then starts a coroutine that rebuilds the spawn-point list every 2 seconds. The
 * list holds indices of every tenth depth-grid point whose screen position lies inside the
 * container and within a border band. Update does nothing until that list has entries. Every 1 to
 * 3 seconds it fills empty slots with new tanks and gives new tanks, and about half of the others,
 * a random target inside the camera's view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class TanksController : MonoBehaviour
{
    public int MaxCountTanks = 10;
    public Tank tankPref;

    public Faders VisibleArea;

    /// <summary>
    /// A destroyed Tank compares equal to null in Unity, so its slot counts as empty in the next
    /// spawn pass.
    /// </summary>
    Tank[] tanks;

    bool isInit = false;
    bool IsRunning = true;

    float t = 0;
    float timeWait = 0;

    DepthSourceViewNature kinectDataDepth;

    // Use this for initialization
    IEnumerator Start()
    {
        LoadSettings();
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        // Sized after LoadSettings so the value from the settings file decides how many slots
        // there are.
        tanks = new Tank[MaxCountTanks];

        yield return new WaitWhile(() => !VisibleArea.IsInit);

        isInit = true;

        StartCoroutine(RecalculateRespawnPoints());
    }


    protected virtual void LoadSettings()
    {
        MaxCountTanks = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "MaxCountTanks", MaxCountTanks);
    }


    int[] spawnPoints = null;
    Rect r1, r2, r3, r4;
    Vector2 screenBorderOffset;

    IEnumerator RecalculateRespawnPoints()
    {
        while (IsRunning)
        {
            List<int> spawnPointsList = new List<int>();

            Rect sppawnScreenRect = RectTransformToScreenSpace(VisibleArea.Container);

            // Bands are a seventh of the width and a sixth of the height; a 1400×900 container
            // gets 200 px side bands and 150 px bottom and top bands.
            screenBorderOffset = new Vector2(sppawnScreenRect.width / 7, sppawnScreenRect.height / 6);

            // Screen y grows upward, so r1 is the bottom band, r2 the left band, r3 the right band
            // and r4 the top band.
            r1 = new Rect(sppawnScreenRect.x, sppawnScreenRect.y, sppawnScreenRect.width, screenBorderOffset.y);
            r2 = new Rect(sppawnScreenRect.x, sppawnScreenRect.y, screenBorderOffset.x, sppawnScreenRect.height);
            r3 = new Rect(sppawnScreenRect.x + sppawnScreenRect.width - screenBorderOffset.x, sppawnScreenRect.y, screenBorderOffset.x, sppawnScreenRect.height);
            r4 = new Rect(sppawnScreenRect.x, sppawnScreenRect.y + sppawnScreenRect.height - screenBorderOffset.y, sppawnScreenRect.width, screenBorderOffset.y);

            // Only every tenth grid point is tested, which limits the cost of each pass.
            for (int i = 0; i < kinectDataDepth.GridPoints.Length; i += 10)
            {
                Vector3 point = kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[i]);

                Vector3 point2d = Camera.main.WorldToScreenPoint(point);

                if (RectTransformUtility.RectangleContainsScreenPoint(VisibleArea.Container, (Vector2)point2d))
                {
                    if (r1.Contains(point2d) || r2.Contains(point2d) || r3.Contains(point2d) || r4.Contains(point2d))
                    {
                        spawnPointsList.Add(i);
                    }
                }

            }


            // An empty list keeps Update from spawning anything until a later pass finds points.
            spawnPoints = spawnPointsList.ToArray();

            yield return new WaitForSeconds(2f);
        }
    }


    /// <summary>
    /// Converts a RectTransform into a screen rect with a bottom-left origin, as WorldToScreenPoint
    /// gives, with the pivot taken into account.
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Rect rect = new Rect(transform.position.x, transform.position.y, size.x, size.y);
        // Example: a 200×100 rect at (400,300) with pivot (0.5,0.5) starts at (300,250).
        rect.x -= (transform.pivot.x * size.x);
        rect.y -= (transform.pivot.y * size.y);
        return rect;
    }



    // Update is called once per frame
    void Update()
    {
        if (!isInit)
            return;


        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            return;
        }


        // t and timeWait start at 0, so the first pass runs as soon as spawn points exist; each
        // pass picks a new wait of 1 to 3 seconds.
        if (Time.time - t > timeWait)
        {
            timeWait = Random.Range(1, 3f);
            t = Time.time;

            for (int i = 0; i < tanks.Length; i++)
            {
                var tank = tanks[i];

                // Existing tanks keep their current target about half the time.
                bool isnew = Random.value > 0.5f;

                // A spawn point is drawn for every slot, but it is used only when the slot is
                // empty.
                Vector3 point = kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[spawnPoints[Random.Range(0, spawnPoints.Length)]]);

                if (tank == null)
                {
                    tanks[i] = CreateTank(point);
                    isnew = true;
                }

                if (isnew)
                {
                    // Projects the screen corners at distance 1 from the camera and keeps their x
                    // and z; Min and Max order them so the random range below is valid whichever
                    // way the camera is turned.
                    Vector3 min = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 1));
                    Vector3 max = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 1));

                    float _minX = Mathf.Min(min.x, max.x);
                    float _maxX = Mathf.Max(min.x, max.x);

                    float _minY = Mathf.Min(min.z, max.z);
                    float _maxY = Mathf.Max(min.z, max.z);

                    min = new Vector3(_minX, 0, _minY);
                    max = new Vector3(_maxX, 0, _maxY);



                    // World x becomes toPos.x and world z becomes toPos.y.
                    tanks[i].toPos = new Vector2(Random.Range(min.x, max.x), Random.Range(min.z, max.z));
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Ends the while loop in RecalculateRespawnPoints.
        IsRunning = false;
    }

    internal Tank CreateTank(Vector3 point)
    {
        // Tanks are parented to this controller with a random yaw, which gives Tank's gizmo the
        // parent it needs.
        return Instantiate(tankPref, point, Quaternion.Euler(0, Random.Range(0, 360), 0), transform);
    }


    /// <summary>
    /// Draws the current spawn points, the first one red and the rest yellow.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (kinectDataDepth == null || kinectDataDepth.GridPoints == null)
            return;


        Color previousColor = Gizmos.color;
        Gizmos.color = Color.yellow;

        if (spawnPoints != null)
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                var pointIndex = spawnPoints[i];

                Vector3 point = kinectDataDepth.transform.TransformPoint(kinectDataDepth.GridPoints[pointIndex]);

                if (i == 0)
                    Gizmos.color = Color.red;

                Gizmos.DrawSphere(point, 1);

                Gizmos.color = Color.yellow;
            }


        Gizmos.color = previousColor;
    }
}
