using System;
using UnityEngine;

/// <summary>
/// Animates the colour of its object's renderer from the colour it starts with toward
/// Color.to_color over Color.duration seconds, back and forth while Color.IsRepeat is set.
/// </summary>
public class AnimatedElementEx : MonoBehaviour
{
    public ColorAnimation Color = new ColorAnimation();
    Renderer rend;

    void Start()
    {
        rend = GetComponent<Renderer>();
        Color.current = rend != null && rend.material != null ? rend.material.color : UnityEngine.Color.white;
        Color.ResetInFromState();
    }

    void Update()
    {
        UnityEngine.Color c = Color.Step(Time.deltaTime);
        if (rend != null && rend.material != null) rend.material.color = c;
    }

    [Serializable]
    public class ColorAnimation
    {
        public bool IsRepeat = true;
        public UnityEngine.Color to_color = UnityEngine.Color.white;
        public float duration = 1;
        internal UnityEngine.Color current;
        UnityEngine.Color from;
        float t;

        /// <summary>
        /// Starts the animation again from the colour shown now.
        /// </summary>
        public void ResetInFromState()
        {
            from = current;
            t = 0;
        }

        internal UnityEngine.Color Step(float deltaTime)
        {
            t += deltaTime / duration;
            float k = IsRepeat ? 1 - Math.Abs(t % 2 - 1) : Math.Min(t, 1);
            current = UnityEngine.Color.Lerp(from, to_color, k);
            return current;
        }
    }
}
