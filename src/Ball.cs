/*
 * Moves one coloured ball across the ground toward its MovableObject target, keeping it on the
 * surface found by a downward raycast. The ball is destroyed after LIVETIME seconds or when it
 * pops. It pops with an explosion, and reports its colour to GameController.CrashBall, when its
 * height jumps by more than 0.5 between frames or rises above the depth range minus killsensorMax.
 * Speed, size and the border colour interval are static, so the setters change every ball at once,
 * and GameController reads the interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XMLSystem.Settings;

public class Ball : MovableObject
{
    public GameController.ColorBall color;
    public LayerMask ground;
    public GameObject explosionPref;

    /// <summary>
    /// Ground height from the last raycast hit; Update sets the ball to it before moving, so a new
    /// height shows one frame later.
    /// </summary>
    private float YPos;
    bool isStart = true;

    Vector3 normal = Vector3.up;

    float killsensorMax = 2;
    float killsensorMin = 2;

    public static float TimeChangeBorderColor { get { return timeChangeBorderColor; } }

    private DepthSourceViewNature kinectDataDepth;

    const float LIVETIME = 20;

    // Use this for initialization
    void Start()
    {
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        // Read from the TANKSGAME settings section, with the field values as defaults.
        killsensorMax = XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMax", killsensorMax);
        killsensorMin = XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMin", killsensorMin);

        // Size is applied only once here, so SetSize affects only balls that start afterwards.
        transform.localScale = Vector3.one * size;

        // live timer
        StartCoroutine(_LiveTimer());
    }

    System.Collections.IEnumerator _LiveTimer()
    {
        yield return new WaitForSeconds(LIVETIME);
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (hasDie)
            return;

        Vector3 dir = new Vector3(toPos.x, 0, toPos.y) - transform.position;
        dir.y = 0;
        dir.Normalize();
        Debug.DrawLine(transform.position, new Vector3(toPos.x, transform.position.y, toPos.y), Color.red);

        bool killByY = false;
        Vector3 pos = transform.position;
        pos.y = YPos;
        transform.position = pos;

        transform.position += dir * Time.deltaTime * speed;

        // RayCast Y pos
        RaycastHit hit;
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 10, -Vector3.up), out hit, 5000, ground.value))
        {
            float diffPos = Mathf.Abs(YPos - hit.point.y);
            // The first hit only records YPos; after that a step of more than 0.5, e.g. from 1.0
            // to 1.7 (diff 0.7), pops the ball.
            killByY = (!isStart && diffPos > 0.5f);
            YPos = hit.point.y;
            normal = hit.normal;
            isStart = false;
        }

        float depthRange = kinectDataDepth.MaxDepth - kinectDataDepth.MinDepth;

        // touch stone killsensor
        if (killByY || YPos > depthRange - killsensorMax)
        {
            StopAllCoroutines();
            // The explosion appears 50 units above the ball and is removed after 2 seconds;
            // Destroy is deferred to the end of the frame, so CrashBall below still runs.
            Destroy(Instantiate(explosionPref, transform.position + Vector3.up * 50, Quaternion.identity), 2);
            Destroy(gameObject);

            GameController.CrashBall(color);
        }
    }

    static float speed = 1;
    static float size = 1;
    static float timeChangeBorderColor = 5;
    public static void SetSpeed(float _speed)
    {
        speed = _speed;
        Debug.Log("[Ball speed] " + speed);
    }
    public static void SetSize(float _size)
    {
        size = _size;
        Debug.Log("[Ball size] " + size);
    }
    public static void SetTimeChangeBorderColor(float time)
    {
        timeChangeBorderColor = time;
        Debug.Log("[Ball time change] " + timeChangeBorderColor);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(new Vector3(toPos.x, 0, toPos.y), 1);
    }
}
