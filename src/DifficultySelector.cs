/*
 * Keeps the current mission's difficulty in step with a row of toggles, where the toggle at index
 * i stands for Difficulty value i. Start restores the last choice for completed missions, then
 * hooks setDifficulty to each toggle's change event, and OnDestroy unhooks it.
 */
using UnityEngine;

public class DifficultySelector : MonoBehaviour
{
    private bool initFinished = false;

    public UIToggle[] difficulties;

    void Start()
    {
        Mission current = MissionManager.Instance.Current;

        Difficulty recentDifficulty = current.RecentDifficulty;
        // Set before the restore below because setDifficulty exits while this is false, so the
        // restored choice would otherwise be ignored.
        initFinished = true;
        if (current.IsMissionCompleted)
        {
            difficulties[(int)recentDifficulty].value = true;
            setDifficulty();
        }

        foreach (var diff in difficulties)
            EventDelegate.Add(diff.onChange, setDifficulty);
    }

    void OnDestroy()
    {
        foreach (var diff in difficulties)
            EventDelegate.Remove(diff.onChange, setDifficulty);
    }

    public void setDifficulty()
    {
        if (!initFinished)
            return;

        // Only the first toggle that is on is applied. Patterns are regenerated only when the
        // difficulty actually changes.
        for (int i = 0; i < difficulties.Length; i++)
        {
            UIToggle toggle = difficulties[i];
            if (!toggle.value)
                continue;
            //If current is same, don't update
            if (MissionManager.Instance.Current.missionDifficulty == (Difficulty)i)
                continue;

            Mission currentMission = MissionManager.Instance.Current;
            Difficulty newDifficulty = (Difficulty)i;

            currentMission.missionDifficulty = newDifficulty;
            currentMission.RecentDifficulty = newDifficulty;
            FloorGenerator.Instance.GetMatchingPatterns();
            break;
        }
    }
}
