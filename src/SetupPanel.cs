/*
 * Mirrors two slider values into their Text labels using float.ToString.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetupPanel : MonoBehaviour
{
    public Text sliderText1;
    public Text sliderText2;

    public void Slider1Changed(float val)
    {
        sliderText1.text = val.ToString();
    }

    public void Slider2Changed(float val)
    {
        sliderText2.text = val.ToString();
    }
}
