/*
 * Runs the countdown before a level. Start reads the localized prefix, switches boosters off and
 * starts the countdown. Delay shows "prefix N" once per second until goDelay seconds remain. It
 * then hides the plus buttons, shows the go text for those seconds and calls StartPlay. StartPlay
 * logs a timed start event, applies the boosters and switches to gameplay. Interrupt stops the
 * countdown, but only after its first frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartDelay : MonoBehaviour
{
    public static StartDelay instance;

    public UILabel label;

    public int delay = 3;

    public int goDelay = 1;

    public string goText = "GO";

    public GameObject resources;

    public GameObject playButton;

    public GameObject tapHandler;

    private int remainingTime;

    private bool initFinished;

    private string prefix;

    public void Start()
    {
        prefix = Localization.Get("start_in2");
        // With delay 3 and goDelay 1, the total is 4. The label shows 3, 2 and 1, then the go text
        // for one second.
        remainingTime = delay + goDelay;
        Boosters.OffAllBoosters();
		DoStart ();
    }
	
	public void DoStart () {
		NGUITools.SetActive(resources, true);
		StartCoroutine(Delay());
	}

    IEnumerator Delay()
    {
        yield return new WaitForEndOfFrame();

        // Until this is set, Interrupt does nothing.
        initFinished = true;
        while (remainingTime > goDelay)
        {
            label.text = string.Format("{0} {1}", prefix, remainingTime - goDelay);
            remainingTime--;
            // These are scaled seconds, so the countdown halts while the time scale is 0.
            yield return new WaitForSeconds(1);
        }

        ResourcePanelManager.instance.SetPlusesVisibility(false);
		label.text = Localization.Get("go_text");
		while (remainingTime > 0) {
            remainingTime--;
            yield return new WaitForSeconds(1);
        }

        StartPlay();

        yield return 0;
    }

    public void Interrupt()
    {
        if (initFinished)
        {
            StopAllCoroutines();
            label.text = Localization.Get("go_text");
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public void StartPlay()
    {
        NGUITools.SetActive(tapHandler, true);

        var statisticParams = new Dictionary<string, string>();
        statisticParams.Add(StatisticsManager.missionId, MissionManager.Instance.Current.missionIndex.ToString());
        statisticParams.Add(StatisticsManager.difficulty, MissionManager.Instance.Current.missionDifficulty.ToString());
        statisticParams.Add(StatisticsManager.missionReplay, MissionManager.Instance.Current.IsMissionCompleted.ToString());
        StatisticsManager.logEventWithParameters(StatisticsManager.startLevel, statisticParams, isTimed: true);

        // When StartPlay is called during the countdown, this stops Delay so it cannot call
        // StartPlay a second time.
        Interrupt();
        Boosters.ApplyBoosters();
        ActiveBoosters.instance.SetBoostersIcons();
		ActiveBoosters.instance.ShowActiveBoosters();
        GameplayPanelsManager.instance.ShowGamePlay();
        GameAttribute.gameAttribute.isPlaying = true;
        PushNotificationsManager.instance.updateStartTime();
        CameraFollow.instace.MoveToGamePlayView();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Once stopped here, the countdown resumes only if DoStart is called again.
            Interrupt();
        }
    }
}
