/*
 * Keeps a labeled slider's caption and value readout in sync, in edit mode as well as play:
 * OnEnable finds the children named "Slider", "Text" and "TextValue", and Update writes the
 * serialized title into the caption each frame.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SliderEx : MonoBehaviour {
    [SerializeField]
    private string title;
    private Slider slider;
    private Text titleText;
    private Text valueText;
    private bool hasInit;

    public string Title { get { return title; } set { title = value; } }
    public Slider Slider { get { return slider; } set { slider = value; } }


    private void OnEnable()
    {
        slider = transform.Find("Slider").GetComponent<Slider>();
        titleText = transform.Find("Text").GetComponent<Text>();
        valueText = transform.Find("TextValue").GetComponent<Text>();

		// hasInit stops later enables from adding a second value listener.
		if(!hasInit)
		{
			hasInit = true;
			slider.onValueChanged.AddListener((val) =>
			{
				valueText.text = val.ToString();
			});
		}
    }

    private void Update()
    {
		if(titleText == null)
		{
			OnEnable();
		}
        titleText.text = title;
    }
}
