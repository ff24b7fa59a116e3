/*
 * Hides all child GUI objects at start, then waits until FloorGenerator exists and has finished
 * initializing before showing every child except BuyCoins and PauseMenu; Update refreshes coin and
 * distance labels only after that point.
 */
using UnityEngine;
using System.Collections;

public class GamePlayGUI : MonoBehaviour {
	public GUIText coins;
	public GUIText distance;
	
	void Start(){
		foreach(Transform child in transform)
			child.gameObject.SetActive(false);
		Util.Log("gui start");
		StartCoroutine(WaitForLoading());
	}
	
	IEnumerator WaitForLoading(){
		// yield return 0 waits one frame between checks.
		while(FloorGenerator.Instance == null || !FloorGenerator.Instance.initComplete)
			yield return 0;
		foreach(Transform child in transform)
			if(child.name != "BuyCoins" && child.name != "PauseMenu")
				child.gameObject.SetActive(true);
		Util.Log("gui wait");
	}
	
	void Update(){
		if(FloorGenerator.Instance != null && FloorGenerator.Instance.initComplete)
		{
			coins.text = ((int)GameAttribute.gameAttribute.coin).ToString();
			distance.text = ((int)GameAttribute.gameAttribute.distance).ToString();
		}
	}
}
