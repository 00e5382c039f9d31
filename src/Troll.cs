/*
 * A troll that walks toward toPos, following ground height and slope by raycasting down each
 * frame. It dies when the ground under it changes by more than 0.3 between hits, or when its
 * height passes the depth limit. On death it sets hasDie, starts the Die animation and plays a
 * random death sound. Without a butterfly prefab it is removed after 3 seconds and GameController
 * is told. Otherwise a butterfly explosion is spawned and the troll is removed after 1 second.
 */
using UnityEngine;

public class Troll : MovableObject
{
    public float speed = 1; 
    public float speedRotation = 2;
    public LayerMask ground;

    public AudioClip[] dieSounds;

    public GameObject butterflyExplosionPref;

    private float YPos;
    private bool isStart = true;
    private DepthSourceViewNature kinectDataDepth;
    private Vector3 normal = Vector3.up;
    private float killsensorMax = 2f;
    private float killsensorMin = 2f;

    private Animator anim;
    private AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();

        kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();

        killsensorMax = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMax", killsensorMax);
        killsensorMin = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "killsensorMin", killsensorMin);

        // Copies the TANKSGAME setting, which defaults to true, into kinectDataDepth.UsePhisycs.
        kinectDataDepth.UsePhisycs = XMLSystem.Settings.XMLSettings.GetValueWithAdd("TANKSGAME", "kinectDataDepth.UsePhisycs", true);

    }


    // Update is called once per frame
    void Update()
    {
        // Once hasDie is set below, movement stops during the death animation and the death branch
        // cannot run again.
        if (hasDie)
            return;

        // The y of -90 is thrown away when dir.y is zeroed.
        Vector3 dir = new Vector3(toPos.x, -90, toPos.y) - transform.localPosition;
        dir.y = 0;
        dir.Normalize();
        Quaternion rotation = Quaternion.LookRotation(dir, normal);

        transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, Time.deltaTime * speedRotation);
        var toposition = transform.position;

        toposition.y = YPos;
        transform.position = toposition;

        // The troll always walks forward while turning toward its target, so it circles once it
        // arrives.
        transform.localPosition += transform.forward * Time.deltaTime * speed;

        Ray ray = new Ray(transform.position + Vector3.up * 10, -Vector3.up);

        RaycastHit hit;
        bool kill = false;
        if (Physics.Raycast(ray, out hit, 5000, ground.value))
        {
            var dif = Mathf.Abs(YPos - hit.point.y);
            // The threshold is 0.3 here, stricter than the tanks' 0.5, so smaller changes in the
            // ground kill a troll.
            kill = !isStart && dif > 0.3f;
            YPos = hit.point.y;

            normal = hit.normal;
            isStart = false;
        }

        float depthRange = kinectDataDepth.MaxDepth - kinectDataDepth.MinDepth;

        if (kill || YPos > depthRange - killsensorMax)
        {
            hasDie = true;

            anim.SetBool("Die", true);
            if (butterflyExplosionPref == null)
            {
                Destroy(gameObject, 3);
                // GameController is notified only on this path; a troll with a butterfly prefab
                // dies without calling TrollIsDie.
                GameController.TrollIsDie();
            }
            else
            {
                var explode = Instantiate(butterflyExplosionPref, transform.position, Quaternion.identity);
                Destroy(explode, 2);

                Destroy(gameObject, 1);

                
            }
            // dieSounds must not be empty; the integer Random.Range(0, n) picks an index from 0 to
            // n-1.
            audioSource.PlayOneShot(dieSounds[Random.Range(0, dieSounds.Length)]);
        }
    }



    private void OnDrawGizmos()
    {
        // Draws the target relative to the parent's position, so the troll needs a parent.
        Gizmos.DrawSphere(transform.parent.position + new Vector3(toPos.x, transform.localPosition.y + 10, toPos.y), 1);
    }
}
