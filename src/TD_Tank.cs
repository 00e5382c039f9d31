/*
 * A tank that turns and drives toward toPos3 over ground found by downward raycasts. More than 40
 * units from the target, it drives forward and follows the terrain height and slope. Within 40
 * units, it keeps its height and fires a bullet at the target every few seconds. It is destroyed
 * with an explosion when the ground height under it changes by more than 0.5 between hits, or when
 * that height passes the depth limit. Each such loss raises the static StartDamage that later
 * tanks copy at Start.
 */
using UnityEngine;


public class TD_Tank : MovableObject
{
    public float speed = 1;
    public float speedRotation = 2;
    public float damage = 1;
    public LayerMask ground;

    public Transform normalTransform;
    public GameObject explosionPref;

    public Transform turret;

    /// <summary>
    /// Shared by all tanks: each tank copies it in Start, and each tank destroyed in Update adds
    /// damageIncrement, so with the defaults new tanks deal 1, then 1.5, then 2.
    /// </summary>
    public static float StartDamage = 1;
    private static float damageIncrement = 0.5f;

    private float YPos;
    /// <summary>
    /// Skips the height-jump check on the first ground hit, when YPos still holds its initial 0.
    /// </summary>
    private bool isStart = true;
    private DepthSourceViewNature kinectDataDepth;
    private Vector3 normal = Vector3.up;
    private float killsensorMax = 2f;
    private float killsensorMin = 2f;
    public MeshRenderer[] m_renderer;

    float t_fire = 0;
    float t_fireRepeate = 4;
    // Use this for initialization
    void Start()
    {
        damage = StartDamage;

        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        killsensorMax = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMax", killsensorMax);
        killsensorMin = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMin", killsensorMin);

        foreach (var item in m_renderer)
        {
            // Reading .material gives each renderer its own material instance, so the random
            // colour changes only this tank.
            item.material.color = UnityEngine.Random.ColorHSV();
        }
    }


    // Update is called once per frame
    void Update()
    {
        if (hasDie)
            return;

        Vector3 dir = toPos3 - transform.position;
        // The direction is flattened so the tank only turns around its vertical axis.
        dir.y = 0;
        dir.Normalize();

        Quaternion rotation = Quaternion.LookRotation(dir, normal);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, Time.deltaTime * speedRotation);

        bool kill = false;

        Vector3 p = transform.position;

        if (Vector3.Distance(toPos3, p) < 40)
        { 
            // Near the target the tank stays at its last ground height and stops moving; normal is
            // not updated on this branch.
            p.y = YPos;
            transform.position = p; 

            //stop
            Ray ray = new Ray(transform.position + Vector3.up * 10, -Vector3.up);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, 5000, ground.value))
            {
                var dif = Mathf.Abs(YPos - hit.point.y);
                // A change of more than 0.5 since the last hit counts as the ground moving under
                // the tank; for example, YPos going from 3.0 to 3.7 destroys it.
                kill = !isStart && dif > 0.5f;
                YPos = hit.point.y;

                isStart = false;
            }


            /// fire

            if (t_fire > t_fireRepeate)
            {
                t_fire = 0;
                BulletSpawner.Spawn(transform.position, (toPos3- transform.position).normalized, damage);
            }
            else
            {
                t_fire += Time.deltaTime;
            }
        }
        else
        {
            Vector3 toposition = transform.position;

            toposition.y = YPos;
            transform.position = toposition;

            // The tank drives along its current facing, which turns gradually toward the target,
            // so its path curves.
            transform.position += transform.forward * Time.deltaTime * speed;

            Ray ray = new Ray(transform.position + Vector3.up * 10, -Vector3.up);

            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, 5000, ground.value))
            {
                var dif = Mathf.Abs(YPos - hit.point.y);
                kill = !isStart && dif > 0.5f;
                YPos = hit.point.y;

                normal = hit.normal;

                isStart = false;
            }
        }



        // With MinDepth 500, MaxDepth 1500 and killsensorMax 2, a ground height above 998 destroys
        // the tank.
        float depthRange = kinectDataDepth.MaxDepth - kinectDataDepth.MinDepth;

        if (kill || YPos > depthRange - killsensorMax)
        {
            // The explosion is placed 50 units above the tank.
            var explode = Instantiate(explosionPref, transform.position + Vector3.up * 50, Quaternion.identity);
            Destroy(explode, 2);

            Destroy(gameObject);

            StartDamage += damageIncrement;
        }
    }

    /// <summary>
    /// Sets the damage that tanks created after this call start with.
    /// </summary>
    public static void SetStartDamage(float damage)
    {
        StartDamage = damage;
    }

    /// <summary>
    /// Sets how much StartDamage grows with each tank destroyed in Update.
    /// </summary>
    public static void SetDifficly(float difficly)
    {
        damageIncrement = difficly;
    }

 
}
