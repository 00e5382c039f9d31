/*
 * A bug that removes itself when it reaches its target instead of picking a new one. On touching
 * anything not tagged Bug, it destroys itself once and spawns a hearts effect if the other object
 * is tagged Player, or the explosion prefab otherwise.
 */
using UnityEngine;

public class Box : Bug
{
    public GameObject heartsPref;
    /// <summary>
    /// Replaces the base retargeting, so reaching the target ends this object.
    /// </summary>
    protected override void BugInPosition()
    {
        Destroy(gameObject);
    }
    protected override void OnTriggerEnter2D(Collider2D collision)
    {
        if (!isDestroyed && !collision.gameObject.CompareTag("Bug"))
        {
            isDestroyed = true;
            Destroy(gameObject);
            if (collision.gameObject.CompareTag("Player"))
            {
                Instantiate(heartsPref, transform.position, transform.rotation, transform.parent);
            }
            else
            {
                Instantiate(explosionPref, transform.position, transform.rotation, transform.parent);
            }
        }
    }

    protected override void OnTriggerStay2D(Collider2D collision)
    {
        if (!isDestroyed && !collision.gameObject.CompareTag("Bug"))
        {
            isDestroyed = true;
            Destroy(gameObject);
            if (collision.gameObject.CompareTag("Player"))
            {
                Instantiate(heartsPref, transform.position, transform.rotation, transform.parent);
            }
            else
            {
                Instantiate(explosionPref, transform.position, transform.rotation, transform.parent);
            }
        }
    }
}
