/*
 * Gives the object a random whole-degree yaw from 0 to 359 at start and keeps its other local
 * angles.
 */
using UnityEngine;

public class LavaRandomRotation : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        Vector3 angles = transform.localEulerAngles;
        angles.y = Random.Range(0, 360);

        transform.localEulerAngles = angles;
    }
 
}
