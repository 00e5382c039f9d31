/*
 * Makes a player vehicle follow the nearest tracked hand along the chosen axes. Each frame, Update
 * picks the hand whose collider lies closest to the vehicle's collider and moves part way toward
 * it. Vehicles that are not the player do nothing here.
 */
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    public bool IsPlayer;
    public DownloadVehicleGame track;
    public bool MoveByX;
    public bool MoveByY = true;
    private Collider2D car_collider;
    private bool HasCaptured;

    private Transform parentCapture;

    // Use this for initialization
    void Start()
    {
        car_collider = GetComponent<Collider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (IsPlayer)
        {
            if (track.hands.Count > 0)
            {
                // A copy is sorted so the order of track.hands stays unchanged.
                List<HandInfo> handsOrdered = new List<HandInfo>(track.hands);
                // Sorted by collider distance to the car, nearest first; null entries go last.
                handsOrdered.Sort((a, b) =>
                {
                    if (a == null)
                    {
                        return b == null ? 0 : 1;
                    }
                    if (b == null)
                    {
                        return -1;
                    }
                    var distB = b.collider.Distance(car_collider).distance;
                    var distA = a.collider.Distance(car_collider).distance;
                    return distA.CompareTo(distB);
                });
                // The nearest hand is chosen again each frame. HasCaptured is cleared after the
                // move, so the vehicle stands still in frames with no hands.
                parentCapture = handsOrdered[0].hand;
                HasCaptured = true;
            }
            if (HasCaptured)
            {
                var handPos = parentCapture.position;
                var targetPos = transform.position;
                if (MoveByX)
                {
                    targetPos.x = handPos.x;
                }
                if (MoveByY)
                {
                    targetPos.y = handPos.y;
                }
                var diff = targetPos - transform.position;
                // The step is the gap times deltaTime, so a gap of 100 at 0.02 s per frame moves 2
                // units, and the vehicle slows as it closes in.
                transform.position += diff * Time.deltaTime;
                HasCaptured = false;
            }
        }
    }
    /// <summary>
    /// Measures from the hand's collider to this object's BoxCollider2D.
    /// </summary>
    private ColliderDistance2D DistanceToHand(HandInfo hand)
    {
        return hand.collider.Distance(transform.GetComponent<BoxCollider2D>());
    }
}
