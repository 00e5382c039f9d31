using UnityEngine;

public class lb_CrowProximity : MonoBehaviour {

	// Send "CrowIsClose" to a bird when it enters the trigger
	void OnTriggerEnter(Collider col) {
		// Only colliders tagged lb_bird get the message; anything else entering is ignored.
		if (col.tag == "lb_bird") { 
			col.SendMessage("CrowIsClose");
		}
	}
}
