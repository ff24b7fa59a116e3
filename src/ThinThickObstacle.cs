/*
 * Shows exactly one variant: the thick object when isThick, the thin one otherwise.
 */
using UnityEngine;

public class ThinThickObstacle : MonoBehaviour {
	
	public GameObject thinObject;
	
	public GameObject thickObject;
	
	public void Activate(bool isThick) {
		thinObject.SetActive(!isThick);
		thickObject.SetActive(isThick);
	}
}
