/*
 * Keeps a UI title in sync: on enable it finds the child Image and its Text, and every frame, also
 * in edit mode, copies the serialized title into that Text.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GroupBox : MonoBehaviour
{
    Image textbg;
    Text titleText;
    [SerializeField]
    string title;

    public string Title { get => title; set => title = value; }

    void OnEnable()
    {
        textbg = transform.Find("Image").GetComponent<Image>();
        titleText = transform.Find("Image/Text").GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (titleText == null)
            OnEnable();
        titleText.text = title;
    }
}
