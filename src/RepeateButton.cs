using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class RepeateButton : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
{
    
    public float fequency = 0.1f;
    private float lastClickTime;
    bool isDown = false;
    public bool SubmitOnButton;
    public UnityEvent OnClick;
    Button btn;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        isDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;
    }

    
    void Update () {
		// The Button is fetched only when SubmitOnButton is set.
		if(SubmitOnButton && btn ==null)
		{
			btn = GetComponent<Button>();
		}
		
		// lastClickTime starts at 0, so the first fire comes on the first frame held, then at most
		// once per fequency seconds, capped by frame rate.
		if(isDown && Time.time - lastClickTime> fequency)
		{
			lastClickTime = Time.time;
			OnClick.Invoke();
			if(SubmitOnButton)
			{
				btn.onClick.Invoke();
			}
		}
	}
}
