/*
 * Holds the values of the current run, which Controller and the panels read and write through the
 * static gameAttribute set in Awake. Reset restores the start state: no coins or distance, one
 * life, not playing, and no popup open.
 */
using UnityEngine;

/// <summary>
/// State of the current run.
/// </summary>
public class GameAttribute : MonoBehaviour
{
	public static GameAttribute gameAttribute;

	[HideInInspector]
	public float coin;
	[HideInInspector]
	public float distance;
	// Above 0 while the cat is alive
	[HideInInspector]
	public float life;
	[HideInInspector]
	public bool pause;
	[HideInInspector]
	public bool isPlaying;
	[HideInInspector]
	public bool RateAppUI;
	[HideInInspector]
	public bool MysteryBoxUI;

	void Awake()
	{
		gameAttribute = this;
		Reset();
	}

	public void Reset()
	{
		coin = 0;
		distance = 0;
		life = 1;
		pause = false;
		isPlaying = false;
		RateAppUI = false;
		MysteryBoxUI = false;
	}

	public bool IsApplicationPause()
	{
		return pause;
	}
}
