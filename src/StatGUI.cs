/*
 * Shows the saved coin and milk totals when the scene starts, and keeps the default text for any
 * missing key.
 */
using UnityEngine;

public class StatGUI : MonoBehaviour
{
	public GUIText  coins;
	public GUIText  milk;
	
	void Start()
	{
		if( PlayerPrefs.HasKey("Coin") )
		{
			coins.text = PlayerPrefs.GetInt("Coin").ToString();
		}
		
		if( PlayerPrefs.HasKey("Milk") )
		{
			milk.text = PlayerPrefs.GetInt("Milk").ToString();
		}
	}
	
	void Update()
	{
	
	}
}
