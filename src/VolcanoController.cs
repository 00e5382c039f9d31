/*
 * Winds down a spawned volcano: StopAll halts emission on child particle systems cached in Start
 * and fades each animated element to clear.
 */
using UnityEngine;

public class VolcanoController : MonoBehaviour
{
    public AnimatedElementEx[] aes;
    private ParticleSystem[] particles;
    private void Start()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void StopAll()
    {
        foreach (var item in particles)
        {
            // Already emitted particles finish their lifetime.
            item.Stop(true, ParticleSystemStopBehavior.StopEmitting);

        }
        foreach (var item in aes)
        {
            item.Color.IsRepeat = false;
            item.Color.to_color = Color.clear;
            item.Color.ResetInFromState();
        }
    }    
}
