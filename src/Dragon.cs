/*
 * Walks a creature toward the inherited target toPos, pinning its height to a downward raycast
 * against the ground layers and tilting it to the hit normal. It dies when ground height jumps
 * more than 0.3 between frames or exceeds the depth range minus killsensorMax. On death it plays
 * an animation and clip, reports to GameController, is destroyed after 3 seconds, and meanwhile
 * only eases down to its last ground height.
 */
using UnityEngine;

public class Dragon : MovableObject
{
    public float speed = 1f;
    public float speedRotation = 2f;
    public LayerMask ground;

    private bool isStart = true;
    private Vector3 normal = Vector3.up;
    private float killsensorMax = 2f;
    private float killsensorMin = 2f;
    private float YPos = 0f;
    private DepthSourceViewNature kinectDataDepth;
    private float soundTimeWait = 3f;

    private Animator anim;
    private AudioSource audioSource;

    public AudioClip[] dieClips;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();
        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
        killsensorMax = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMax", killsensorMax);
        killsensorMin = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMin", killsensorMin);
        kinectDataDepth.UsePhisycs = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "kinectDataDepth.UsePhisycs", true);
    }
    void Update()
    {
        if (hasDie)
        {
            if(transform.position.y != YPos)
            {
                Vector3 toDiePos = transform.position;
                toDiePos.y = YPos;
                // Each frame covers a quarter of the remaining height gap; 4 units down leaves 3
                // after one frame.
                transform.position = Vector3.Lerp(transform.position, toDiePos, 0.25f);
                return;
            }
            return;
        }
        if (t > soundTimeWait)
        {
            soundTimeWait = Random.Range(3f, 5f);
            audioSource.Play();
            t = 0f;
        }
        else
        {
            t += Time.deltaTime;
        }

        // The target's x and y become local x and z; the height term is zeroed, so only the
        // horizontal heading counts.
        Vector3 dir = new Vector3(toPos.x, -90f, toPos.y) - transform.localPosition; dir.y = 0f; dir.Normalize();
        Quaternion toRotation = Quaternion.LookRotation(dir, normal);

        transform.localRotation = Quaternion.Lerp(transform.localRotation, toRotation, Time.deltaTime * speedRotation);
        // Height is reset to the last ground hit; the tilted forward step may shift it, and the
        // next frame resets it again.
        Vector3 p = transform.position; p.y = YPos; transform.position = p;
        transform.localPosition += transform.forward * Time.deltaTime * speed;

        Ray ray = new Ray(transform.position + Vector3.up * 10f, -Vector3.up);
        Debug.DrawRay(ray.origin, ray.direction);
        bool killByY = false;
        if (Physics.Raycast(ray, out RaycastHit hit, 5000, ground.value))
        {
            float delta = Mathf.Abs(YPos - hit.point.y);
            // A jump of more than 0.3 units in ground height between frames counts as a kill;
            // the first hit only sets the height.
            killByY = !isStart && delta > 0.3f;
            YPos = hit.point.y;
            normal = hit.normal;
            isStart = false;
        }
        // Example: MinDepth 500 and MaxDepth 1500 give 1000, so with killsensorMax 2 a ground
        // height above 998 kills.
        float depthsize = kinectDataDepth.MaxDepth - kinectDataDepth.MinDepth;
        if (killByY || YPos > depthsize - killsensorMax)
        {
            hasDie = true;
            anim.SetBool("Die", true);
            Destroy(gameObject, 3f);
            GameController.DragonIsDie();

            audioSource.volume = 0.3f;
            audioSource.PlayOneShot(dieClips[Random.Range(0, dieClips.Length)]);
        }
    }
}
