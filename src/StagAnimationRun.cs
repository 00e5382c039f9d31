/*
 * Moves the animated object forward during the Walk and Run states by a fixed distance per update
 * call, not scaled by Time.deltaTime. Movement starts only once five seconds have passed since t,
 * which is renewed every five seconds while Idle.
 */
using UnityEngine;
public class StagAnimationRun : StateMachineBehaviour
{
	public float walk_speed = 0.1f;
	public float run_speed = 0.5f;
	
	private float t = 0;
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (stateInfo.IsName("metarig|Idle"))
		{
			if (Time.time - t > 5)
			{
				t = Time.time;
				int x = Random.Range(0, 100);
			}
		}
			
		if (stateInfo.IsName("metarig|Walk"))
		{
			if (Time.time - t > 5)
			{
				var root = animator.transform;
				root.position += root.forward * walk_speed;
			}
		}
		else if (stateInfo.IsName("metarig|Run"))
		{
			if (Time.time - t > 5)
			{
				var root = animator.transform;
				root.position += root.forward * run_speed;
			}
		}
	}
}
