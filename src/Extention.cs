using UnityEngine;

public class Extention : MonoBehaviour
{
    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    float Map(float value, float from1, float to1, float from2, float to2)
    {
        // Linear remap from [from1,to1] to [from2,to2]; e.g. 5 in [0,10] to [0,100] gives 50.
        // Equal from1 and to1 divide by zero.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
