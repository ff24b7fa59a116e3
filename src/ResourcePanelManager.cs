/*
 * Lets other code, through a static instance, show or hide the milk, coin and plus objects and set
 * the resource panel's draw depth to 1 or 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourcePanelManager : MonoBehaviour
{  
	public UIPanel panel;
	public GameObject milk;
	public GameObject coins;
	public List<GameObject> pluses;

	/// <summary>
	/// Assigned in Awake, so it is null before any manager awakes and holds the last one to awake.
	/// </summary>
	public static ResourcePanelManager instance;

    void Awake()
    {
        instance = this;      
    }

    public void SetPlusesVisibility(bool visible)
    {
    	foreach(GameObject plus in pluses)
    	{
    		NGUITools.SetActive(plus, visible);
    	}
    }

    public void ShowMilk(bool visible)
    {
    	NGUITools.SetActive(milk, visible);
    }

    public void ShowCoins(bool visible)
    {
    	NGUITools.SetActive(coins, visible);
    }

    public void ResourcesAboveBackground(bool above)
    {
    	// NGUI draws higher-depth panels over lower ones.
    	panel.depth = above ? 1 : 0;
    }
}
