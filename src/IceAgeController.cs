/*
 * Fades a mesh's five colour bands toward a frost colour and drives a snow-range value, both
 * following a value that rises from 0 to 1 and falls back. Start reads the starting colours and
 * borders once. Process then launches a FillFrost coroutine every 0.1 s, and each FillFrost
 * advances the shared counter t every frame for about 0.1 s and writes the blended colours back.
 * The bands switch on in order as t passes each border, and OnDestroy stops the launch loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IceAgeController : MonoBehaviour
{
    private Material mat;
    private float t;
    public float speed = 0.05f;
    public Color frostColor;

    private Color Color1;
    private Color Color2;
    private Color Color3;
    private Color Color4;
    private Color Color5;
    private float ColorBorder1;
    private float ColorBorder2;
    private float ColorBorder3;
    private float ColorBorder4;
    private float ColorBorder5;

    // Use this for initialization
    void Start()
    {
        // Unity's material property returns a copy for this renderer, so the frost changes stay on
        // this mesh.
        mat = GetComponent<MeshRenderer>().material;
        Color1 = mat.GetColor("_Color1");
        Color2 = mat.GetColor("_Color2");
        Color3 = mat.GetColor("_Color3");
        Color4 = mat.GetColor("_Color4");
        Color5 = mat.GetColor("_Color5");
        ColorBorder1 = mat.GetFloat("_ColorBorder1");
        ColorBorder2 = mat.GetFloat("_ColorBorder2");
        ColorBorder3 = mat.GetFloat("_ColorBorder3");
        ColorBorder4 = mat.GetFloat("_ColorBorder4");
        ColorBorder5 = mat.GetFloat("_ColorBorder5");
        StartCoroutine(Process());
    }

    private bool isStarted = true;
    private IEnumerator Process()
    {
        while (isStarted)
        {
            // Every 0.1 s a new FillFrost starts and moves t forward for the next 0.1 s.
            StartCoroutine(FillFrost());
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator FillFrost()
    {
        for (float i = 0; i < 0.1f; i += Time.deltaTime)
        {
            // t grows without limit while PingPong folds it into 0..1; with speed 0.05 it climbs
            // from 0 to 1 in 20 s and then falls back. The tests below check t rather than
            // pingpong, so a band stays active once it is reached while its blend follows
            // pingpong.
            var pingpong = Mathf.PingPong(t += Time.deltaTime * speed, 1);
            if (t > ColorBorder1)
            {
                // Each band blends over the span up to the next border. With borders 0.2 and 0.4,
                // pingpong 0.3 gives (0.3-0.2)/0.2 = 0.5, halfway to frost. Color.Lerp clamps the
                // factor to 0..1.
                mat.SetColor("_Color1", Color.Lerp(Color1, frostColor, (pingpong - ColorBorder1) / (ColorBorder2 - ColorBorder1)));
            }
            if (t > ColorBorder2)
            {
                mat.SetColor("_Color2", Color.Lerp(Color2, frostColor, (pingpong - ColorBorder2) / (ColorBorder3 - ColorBorder2)));
            }
            if (t > ColorBorder3)
            {
                mat.SetColor("_Color3", Color.Lerp(Color3, frostColor, (pingpong - ColorBorder3) / (ColorBorder4 - ColorBorder3)));
            }
            if (t > ColorBorder4)
            {
                mat.SetColor("_Color4", Color.Lerp(Color4, frostColor, (pingpong - ColorBorder4) / (ColorBorder5 - ColorBorder4)));
                mat.SetColor("_Color5", frostColor);
            }
            mat.SetFloat("_SnowRange", pingpong);
            yield return i;
        }
    }

    void OnDestroy()
    {
        isStarted = false;
    }

    public void SetSpeed(float spd)
    {
        speed = spd;
    }
}
