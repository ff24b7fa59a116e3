/*
 * Scripted tutorial that runs on the moving player object, with input blocked. For each of four
 * steps, reaching 5 units before the step's mark starts SlowDown. SlowDown eases time toward 0.5
 * until the mark, then freezes time. WaitForRequiredInput then shows the arrow, polls until the
 * required direction arrives, performs the move and ramps time back up. After the last step, it
 * unblocks input, shows the ready-go text, ramps time to 1 and destroys this component.
 */
using UnityEngine;
using System.Collections;
using System;
using DirectionInput = Controller.DirectionInput;


public class TutorialController : MonoBehaviour {
	private int currentStep;
	private bool isSlowDown; 
	
	private TutorialGUI tutorialGUI;
	
	private GameObject pauseBtn;
	
	/// <summary>
	/// The slowdown starts this many units early. Step 0 triggers at z ≥ 41.875 and freezes at z ≥
	/// 46.875.
	/// </summary>
	private float offset = 5f;
	
	
	/// <summary>
	/// Parallel to stopAt: step i expects requiredActions[i].
	/// </summary>
	private Controller.DirectionInput[] requiredActions = 
	new Controller.DirectionInput[] { DirectionInput.Up, DirectionInput.Down, DirectionInput.Right, DirectionInput.Left};
	
	/// <summary>
	/// Each mark is 50 plus the step's value along z.
	/// </summary>
	private float[] stopAt = new float[] {-3.125f, 7.8125f, 15.000001f, 24.0625f};

	
	// Use this for initialization
	void Start () {
        Controller.instace.blockInput = true;
		currentStep = 0;
		tutorialGUI = GameObject.Find("UI Root")
								.GetComponentsInChildren(typeof(TutorialGUI), true)[0] as TutorialGUI;
		
		isSlowDown = false;
		NGUITools.SetActive(tutorialGUI.pauseBtn.gameObject, false);
	}
	
	void FixedUpdate () {
		if (currentStep < requiredActions.Length) {			
			if (tutorialGUI.pauseBtn.gameObject.activeInHierarchy)
				NGUITools.SetActive(tutorialGUI.pauseBtn.gameObject, false);
			
			// isSlowDown stops a new SlowDown from starting on every fixed step until the current
			// step is done.
			if (transform.position.z + offset >= 50 + stopAt[currentStep] && !isSlowDown) {
				StopAllCoroutines();
				StartCoroutine(SlowDown());
			}
		} else {
		    FloorGenerator.Instance.isTutorial = false;
			// In this final phase, isSlowDown is reused so the ready text is shown only once.
			if (!isSlowDown) {
				NGUITools.SetActive(tutorialGUI.gameObject, true);
				float duration = 3f;
				tutorialGUI.ShowGUI(duration);
				tutorialGUI.ShowText("ready_go", duration);
                Controller.instace.blockInput = false;
                GameAttribute.gameAttribute.pause = false;
				isSlowDown = true;
			}
			// Time rises by 0.005 per fixed step, and once it reaches 1 this component is
			// destroyed.
			if (Time.timeScale < 1f)
			    Time.timeScale += 0.005f;
			else {
                Time.timeScale = 1f;
			    Destroy(this);
			}
		}
	}

	
	IEnumerator SlowDown() {
		isSlowDown = true;
		Util.Log("SlowDown()");
		// Time drops by 0.01 per frame until it reaches 0.5 or the object reaches the mark.
		while (transform.position.z < 50 + stopAt[currentStep] && Time.timeScale > 0.5f) {
			Time.timeScale -= 0.01f;
			yield return new WaitForEndOfFrame();
		}
		
		while (transform.position.z < 50 + stopAt[currentStep]) {
			yield return 0;
		}
		// Time is frozen at the mark until the required input arrives.
		Time.timeScale = 0;
        GameAttribute.gameAttribute.pause = true;
		
		StartCoroutine(WaitForRequiredInput());
	}
	
	IEnumerator WaitForRequiredInput() {
		NGUITools.SetActive(tutorialGUI.gameObject, true);
		
		tutorialGUI.ShowDirection(requiredActions[currentStep]);
		
		Controller.DirectionInput input = Controller.DirectionInput.Null;
		
		// Other directions are ignored. yield 0 waits one frame, so polling still runs while time
		// is frozen.
		while (input != requiredActions[currentStep]) {
			input = Controller.instace.CheckInput();
			yield return 0;
		}
		
		if (requiredActions[currentStep] == DirectionInput.Up) {
			Controller.instace.Jump();
		}
		
		if (requiredActions[currentStep] == DirectionInput.Down) {
		    Controller.instace.TryRoll();
		}
		
		if (requiredActions[currentStep] == DirectionInput.Left || requiredActions[currentStep] == DirectionInput.Right) {
			Controller.instace.Action(requiredActions[currentStep]);
		}
		
		NGUITools.SetActive(tutorialGUI.gameObject, false);
		Controller.instace.directInput = DirectionInput.Null;

        GameAttribute.gameAttribute.pause = false;
		isSlowDown = false;
		// The step advances before the ramp, so FixedUpdate already checks the next mark.
		currentStep++;
        
		// Starting from 0.7 at 0.005 per frame, time reaches 1 after about 60 frames.
		Time.timeScale = 0.7f;
		while (Time.timeScale < 1f) {
			Time.timeScale += 0.005f;
			yield return new WaitForEndOfFrame();
		}
		Time.timeScale = 1;
	}
}
