/*
 * Moves the player shuttle toward the hand closest to its collider, along the axes chosen by
 * MoveByX and MoveByY.
 */
using System.Collections.Generic;
using UnityEngine;

public class KozmoShuttle : MonoBehaviour
{
    public bool IsPlayer;

    public KozmoGame track;
    public bool MoveByX;
    public bool MoveByY = true;

    Collider2D car_collider;
    bool HasCaptured;
    Transform parentCapture;

    private void Start()
    {
        car_collider = GetComponent<Collider2D>();
    }

    private void Update()
    {
        if (IsPlayer)
        {
            if (track.hands.Count > 0)
            {
                // Sorts a copy, so the shared list keeps its order.
                var handsOrdered = new List<HandInfo>(track.hands);
                handsOrdered.Sort((a,b) => 
                { 
                    if(a == null)
                        return b == null ? 0 : 1;
                    if (b == null)
                        return -1;
                    // Collider2D.Distance gives a negative value when the colliders overlap, so an
                    // overlapping hand ranks first.
                    var distA = a.collider.Distance(car_collider).distance;
                    return distA.CompareTo(b.collider.Distance(car_collider).distance);
                });
                parentCapture = handsOrdered[0].hand;
                HasCaptured = true;
            }

            if (HasCaptured)
            {
                var handPos = parentCapture.position;
                var targetPos = transform.position;

                if (MoveByX)
                    targetPos.x = handPos.x;
                if (MoveByY)
                    targetPos.y = handPos.y;

                var delta = targetPos - transform.position;
                // Moves by the gap times the frame time: a 200-unit gap at 60 fps moves about 3.3
                // units this frame.
                transform.position += delta * Time.deltaTime;

                // Cleared each frame, so the shuttle stays put on frames with no hands.
                HasCaptured = false;
            }
        }
    }


    private ColliderDistance2D DistanceToHand(HandInfo hand) {
        return hand.collider.Distance(transform.GetComponent<BoxCollider2D>());
    }
}
