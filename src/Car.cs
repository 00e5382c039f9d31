/*
 * Drives a car that either follows a hand or dies on contact. A player car picks the hand collider
 * nearest its own from the track's hand list each frame and moves part of the vertical gap toward
 * it, keeping its x. Other cars destroy themselves and spawn an explosion when a Player-tagged
 * collider enters or stays in their trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class Car : MonoBehaviour
{
    public bool IsPlayer = false;
    public GameObject explosionPref;
    public RoadTrack track;
    private Collider2D car_collider;
    private bool isDestroyed = false;
    private bool IsEntered = false;

    private bool HasCaptured = false;
    private Vector3 localPoint;
    private ColliderDistance2D dist;
    private Transform parentCapture = null;
    private float t = 0f;

    private void Start()
    {
        car_collider = GetComponent<Collider2D>();
    }

    void Update()
    {
        if (IsPlayer)
        {
            if (track.hands.Count > 0)
            {
                List<HandInfo> handsOrdered = new List<HandInfo>(track.hands);
                // Null entries sort last and the rest by collider distance, so index 0 is the
                // closest hand.
                handsOrdered.Sort((a, b) =>
                {
                    if (a == null)
                    {
                        return b == null ? 0 : 1;
                    }
                    else if (b == null)
                    {
                        return -1;
                    }
                    ColliderDistance2D dista = a.collider.Distance(car_collider);
                    ColliderDistance2D distb = b.collider.Distance(car_collider);
                    return dista.distance.CompareTo(distb.distance);
                });
                parentCapture = handsOrdered[0].hand;
                HasCaptured = true;
            }
            if (HasCaptured)
            {
                Vector3 handPos = parentCapture.transform.position;

                Vector3 targetPos = transform.position;
                targetPos.y = handPos.y;
                Vector3 delta = targetPos - transform.position;
                // Scaling the gap by deltaTime closes it at a rate proportional to its size: a 2
                // unit gap at 60 frames per second moves about 0.033 units this frame.
                transform.position += delta * Time.deltaTime;

                // Cleared each time, so the car moves only in frames where a hand was found.
                HasCaptured = false;
            }
        }
    }
    private ColliderDistance2D DistanceToHand(HandInfo hand)
    {
        return hand.collider.Distance(transform.GetComponent<BoxCollider2D>());
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!isDestroyed && !IsPlayer)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                // The flag keeps Enter and Stay from both spawning an explosion, since Destroy
                // takes effect only at the end of the frame.
                isDestroyed = true;
                Destroy(gameObject);
                Instantiate(explosionPref, transform.position, transform.rotation, transform.parent);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        IsEntered = false;
        HasCaptured = false;
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (!isDestroyed && !IsPlayer)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                isDestroyed = true;
                Destroy(gameObject);
                Instantiate(explosionPref, transform.position, transform.rotation, transform.parent);
            }
        }
    }
}
