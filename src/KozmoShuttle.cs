using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's shuttle follows the hand collider closest to it, along the enabled axes only.
/// </summary>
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
                // Sorts a copy so the order of the game's hand list stays as it is.
                var tempList = new List<HandInfo>(track.hands);
                tempList.Sort((a,b) => 
                { 
                    // A null entry is always pushed toward the end.
                    if(a == null)
                        return b == null ? 0 : 1;
                    if (b == null)
                        return -1;
                    var at = a.collider.Distance(car_collider).distance;
                    return at.CompareTo(b.collider.Distance(car_collider).distance);
                });
                parentCapture = tempList[0].hand;
                HasCaptured = true;
            }

            if (HasCaptured)
            {
                var ap = parentCapture.position;
                var mp = transform.position;

                if (MoveByX)
                    mp.x = ap.x;
                if (MoveByY)
                    mp.y = ap.y;

                var nd = mp - transform.position;
                // Covers the gap in proportion to frame time, so the shuttle eases toward the hand
                // rather than snapping.
                transform.position += nd * Time.deltaTime;

                // Cleared every frame, so the shuttle stops as soon as no hands are tracked.
                HasCaptured = false;
            }
        }
    }


    private ColliderDistance2D GetWorldFarPoint(HandInfo hand) {
        return hand.collider.Distance(transform.GetComponent<BoxCollider2D>());
    }
}
