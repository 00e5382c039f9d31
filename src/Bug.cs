/*
 * Moves a UI element in anchored coordinates toward a target point each frame, either turning its
 * up vector gradually or sliding straight. Within 10 units of the target it calls a virtual hook,
 * which by default picks a new random target within the parent's size. Touching any collider not
 * tagged Bug destroys it once and spawns an explosion.
 */
using UnityEngine;

public class Bug : MonoBehaviour
{
    public float speed = 10f;
    public float speedRotation = 30f;
    public Vector2 toPoint = Vector2.zero;
    public bool Followed = true;
    private Quaternion toRotation = Quaternion.identity;
    private RectTransform rtr;
    public GameObject explosionPref;

    protected bool isDestroyed = false;
    private void Start()
    {
        rtr = GetComponent<RectTransform>();
    }
    void Update()
    {
        Vector2 dir = (toPoint - rtr.anchoredPosition).normalized;
        Debug.DrawRay(rtr.position, dir * 100f);
        // A target exactly behind gets a random nudge of up to 1 on each axis, so the turn has a
        // side to go to.
        bool isInverted = Vector2.Dot(rtr.up, dir) == -1f;
        if (isInverted)
        {
            dir = dir + new Vector2(Random.value, Random.value);
            dir.Normalize();
        }
        if (Followed)
        {
            rtr.up = Vector2.MoveTowards(rtr.up, dir, Time.deltaTime * speedRotation);
            rtr.anchoredPosition += (Vector2)(rtr.up * Time.deltaTime * speed);
        }
        else
        {
            rtr.anchoredPosition += (dir * Time.deltaTime * speed);
        }
        if (Vector2.Distance(rtr.anchoredPosition, toPoint) < 10f)
        {
            BugInPosition();
        }
    }
    protected virtual void BugInPosition()
    {
        // Half the parent's size bounds the new target: a 1024 by 848 parent gives x in -512..511
        // and y in -424..423, since integer Random.Range excludes the upper bound.
        int x = (int)((rtr.parent as RectTransform).sizeDelta.x * 0.5f);
        int y = (int)((rtr.parent as RectTransform).sizeDelta.y * 0.5f);
        int nextPosX = Random.Range(-x, x);
        int nextPosY = Random.Range(-y, y);
        SetToPoint(new Vector2(nextPosX, nextPosY));
    }

    public void SetToPoint(Vector2 to)
    {
        toPoint = to;
    }

    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (!isDestroyed && !collision.gameObject.CompareTag("Bug"))
        {
            isDestroyed = true;
            Destroy(gameObject);
            Instantiate(explosionPref, transform.position, transform.rotation, transform.parent);
        }
    }
    protected virtual void OnTriggerStay2D(Collider2D collision)
    {
        if (!isDestroyed && !collision.gameObject.CompareTag("Bug"))
        {
            isDestroyed = true;
            Destroy(gameObject);
            Instantiate(explosionPref, transform.position, transform.rotation, transform.parent);
        }
    }
}
