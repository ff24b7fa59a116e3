using UnityEngine;

public class FixRatio : MonoBehaviour {

	/// <summary>
	/// Ratio is taken once, from the screen size at Start.
	/// </summary>
	private float ratio;
	
	void Start () {
		
		ratio = (float)Screen.width / (float)Screen.height;
		Vector3 scale = gameObject.GetComponent<GUITexture>().transform.localScale;
		// Example: 1136 x 640 gives a ratio of 1.775, so an x scale of 1 becomes about 0.563.
		scale.x /= ratio;
		gameObject.GetComponent<GUITexture>().transform.localScale = scale;
		
	}
	
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnApplicationQuit()
	{
		Vector3 scale = gameObject.GetComponent<GUITexture>().transform.localScale;
		// Multiplies back by the ratio, reversing the Start scaling.
		scale.x /= (1 / ratio);
		gameObject.GetComponent<GUITexture>().transform.localScale = scale;
	}
	
}
