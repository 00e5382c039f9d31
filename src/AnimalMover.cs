/*
 * Keeps a MovableObject turned toward its inherited target and resting on the ground. Start reads
 * two sensor limits and a physics flag for the scene's DepthSourceViewNature from the TANKSGAME
 * settings. Each Update turns the object on the horizontal plane, applies the height found by the
 * previous frame's downward raycast, then casts again.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using XMLSystem.Settings;

public class AnimalMover : MovableObject
{
	public LayerMask ground;

	public float speedRotation = 2f;
	private bool isStart = true;
	Vector3 normal = Vector3.up;
	private float YPos;
	private DepthSourceViewNature kinectDataDepth;

	private float killsensorMax = 2f;
	private float killsensorMin = 2f;
	
	private void Start()
	{
		kinectDataDepth = FindObjectOfType<DepthSourceViewNature>();
		killsensorMax = XMLSettings.GetValueWithAdd<float>("TANKSGAME", "killsensorMax", killsensorMax);
		killsensorMin = XMLSettings.GetValueWithAdd<float>("TANKSGAME", "killsensorMin", killsensorMin);
		kinectDataDepth.UsePhisycs = XMLSettings.GetValueWithAdd<bool>("TANKSGAME", "kinectDataDepth.UsePhisycs", true);
	}

	void Update()
	{
		if (hasDie)
			return;
		
		// toPos is two-dimensional: its x and y become x and z, so (3, 7) aims at (3, 0, 7).
		Vector3 targetpos = new Vector3(toPos.x, 0, toPos.y);


		var start = transform.localPosition;

		Vector3 dir = targetpos - start;
		dir.y = 0;
		dir.Normalize();


		Quaternion targetRot = Quaternion.LookRotation(dir, normal);
		transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRot, Time.deltaTime * speedRotation);

		var p = transform.position;
		p.y = YPos;

		transform.position = p;

		RaycastHit hit;
		var ray = new Ray(transform.position + Vector3.up * 100, -Vector3.up);


		// The ray starts 100 units up, so ground just under the object is still hit; the new
		// height is only applied next frame.
		if (Physics.Raycast(ray, out hit, 5000, ground.value))
		{
			YPos = hit.point.y;
		}

		isStart = true;
	}
}
