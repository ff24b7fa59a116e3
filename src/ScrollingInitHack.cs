/*
 * Each time it is enabled, it waits for the end of the frame and then repositions the child table
 * and resets the child scroll view, with an optional 0.5 s wait first.
 */
using UnityEngine;

public class ScrollingInitHack : MonoBehaviour {

    private UITable table;
    private UIScrollView scroll;

	void Awake () {
        table = GetComponentInChildren<UITable>();
        scroll = GetComponentInChildren<UIScrollView>();
	}

    void OnEnable() {
        StartReposition();
    }

    public void StartReposition(bool pause = false) {
        Util.Log("REPOS");
        StartCoroutine(Reposition(pause));
    }

    System.Collections.IEnumerator Reposition(bool pause = false) {
        if (pause) {
            // WaitForSeconds uses scaled time, so this wait stalls while the time scale is 0.
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForEndOfFrame();

        table.Reposition();
        scroll.ResetPosition();
    }
}
