/*
 * Shows a fill-image progress bar with a text label; SetProgress turns the object on when needed
 * and sets both, while Clear empties them and hides the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    Image progress;
    [SerializeField]
    TextMeshProUGUI label;

    public void Clear()
    {
        gameObject.SetActive(false);
        label.text = "";
        progress.fillAmount = 0f;
    }

    public void SetProgress(float value, string title)
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        label.text = title;
        progress.fillAmount = value;
    }
}
