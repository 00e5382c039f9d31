/*
 * Colors a depth frame for display. Each frame it pulls depth values from a DepthSourceManager,
 * maps each value to a hue using minDepth and maxDepth, and writes the colors into a texture shown
 * on screenImage. A mouse click shows a different random child object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Coloring : MonoBehaviour {
	public GameObject DepthSourceManager;
	public RawImage screenImage;
	
	private DepthSourceManager _DepthManager;

	[ Range(50f, 1000f) ] public float maxDepth;
	[ Range(50f, 1000f) ] public float minDepth;

	private Color[] ImageColors;
	private Texture2D imageTexture;


	void Start () {
		imageTexture = new Texture2D(512, 424);
	}

	void OnEnable() {
		ChangeTrafaret();
	}

	/// <summary>
	/// Hides every child, then shows one picked at random, which may be the one shown before.
	/// </summary>
	void ChangeTrafaret () {
		foreach (Transform item in transform) {
			item.gameObject.SetActive(false);
		}

		int randomIndex = Random.Range(0, transform.childCount);
		transform.GetChild(randomIndex).gameObject.SetActive(true);

	}
	
	void Update()
	{
		if (Input.GetMouseButtonDown(0)) {
			ChangeTrafaret();
		}
			

		_DepthManager = DepthSourceManager.GetComponent<DepthSourceManager>();
		
		if(_DepthManager == null)
		{
			return;
		}

		DrawColors(_DepthManager.GetData());
	}

	void DrawColors(ushort[] depthData) {

		if (ImageColors == null) {ImageColors = new Color[depthData.Length];} //initialize color array 

		// Each pass fills index i from the front and its mirror index from the back, so half the
		// length covers both ends. A depth above maxDepth gets hue 0 and a depth below minDepth
		// gets hue 0.9. With min 500 and max 1000, a depth of 750 gives hue 0.5.
		for (int i = 0; i < depthData.Length / 2; i ++) {
			if (depthData[i] > maxDepth) {
				ImageColors[i] = Color.HSVToRGB(0, 1f, 1f);
			}
			else if (depthData[i] < minDepth) {
				ImageColors[i] = Color.HSVToRGB(0.9f, 1f, 1f);
			}
			else {
				float normDepth = (depthData[i] - minDepth) / (maxDepth - minDepth);
				ImageColors[i] = Color.HSVToRGB(normDepth, 1f, 1f);
			}

			if (depthData[depthData.Length - i - 1]  > maxDepth) {
				ImageColors[depthData.Length - i - 1] = Color.HSVToRGB(0, 1f, 1f);
			}
			else if (depthData[depthData.Length - i - 1]  < minDepth) {
				ImageColors[depthData.Length - i - 1] = Color.HSVToRGB(0.9f, 1f, 1f);
			}
			else {
				float normDepth = (depthData[depthData.Length - i - 1] - minDepth) / (maxDepth - minDepth);
				ImageColors[depthData.Length - i - 1] = Color.HSVToRGB(normDepth, 1f, 1f);
			}

		} // for

		imageTexture.SetPixels(ImageColors);
		imageTexture.Apply();
		screenImage.texture = imageTexture;
	}
}
