/*
 * About once a second, casts a ray straight down from 1000 units above the object. It then moves
 * the object onto the first hit on the ground layers, so it follows changes in terrain height.
 */
using UnityEngine;

public class TD_Castle : MonoBehaviour
{

    public LayerMask ground;

    float t = 0;
    // Update is called once per frame
    void Update()
    {
        if (t > 1)
        {
            Ray ray = new Ray(transform.position + Vector3.up * 1000, -Vector3.up);

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 50000, ground.value))
            {
                transform.position = hit.point;
            }

            t = 0;
        }
        else
        {
            t += Time.deltaTime;
        }
    }
}
