/*
 * Labels an input field: on enable it finds the child InputField and Text, and every frame, also
 * in edit mode, writes the serialized title into the Text, finding the children again if the Text
 * reference is missing.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class InputFieldEx : MonoBehaviour
{
    InputField textfld;
    Text titleText;
    [SerializeField]
    string title;

    public string Title { get => title; set => title = value; }
    public InputField InputField { get => textfld; set => textfld = value; }
    void OnEnable()
    {
        textfld = transform.Find("InputField").GetComponent<InputField>();
        titleText = transform.Find("Text").GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (titleText == null)
            OnEnable();
        titleText.text = title;
    }
}
