/*
 * Holds the player's coin and milk balances. Each property setter refreshes the labels and writes
 * the value to PlayerPrefs immediately. Awake seeds starter amounts when neither key exists yet.
 * Start then reloads both balances from PlayerPrefs, sets the static instance and asks
 * FacebookCatManager to load resources from its database. SpendMoney and AddMoney reject negative
 * amounts, and on success ask FacebookCatManager to save; AddMoney can skip that save through its
 * flag.
 */
using UnityEngine;

/// <summary>
/// Class for dealing with money / resources
/// </summary>
public class MoneyManager : MonoBehaviour
{
	#region constants
	public const string coinKey = "Coin";
	public const string milkKey = "Milk";
	#endregion
	#region fields
	private int _coin;
	private int _milk;
	public UILabel coinLabel;
	public UILabel milkLabel;
	public int starterCoins = 100;
	public int starterMilk = 10;
	#endregion
	
	#region properties
	public int coin
	{
		get
		{
			return _coin;
		}
		set
		{
				_coin = value; 
				UpdateLabels();
			SaveCoin(_coin);
		}
	}
	public int milk
	{
		get
		{
			return _milk;
		}
		set
		{
			_milk = value;
			UpdateLabels();
			SaveMilk(_milk);
		}
	}
	#endregion
	#region Saved money static getters
	// Used to get real amount of resources (from PrefsManager)
	public static int GetSavedCoin()
	{
		return PlayerPrefs.GetInt(coinKey, 0);
	}

	public static int GetSavedMilk()
	{
		return PlayerPrefs.GetInt(milkKey, 0);
	}

	private void SaveCoin(int coin)
	{
		PlayerPrefs.SetInt(coinKey, coin);
	}
	private void SaveMilk(int coin)
	{
		PlayerPrefs.SetInt(milkKey, coin);
	}
	#endregion
	#region public funcs
	public bool SpendMoney(bool useMilk, int amount)
	{
		var res = false;
		// A zero amount reports success without touching balances or triggering a save.
		if(amount == 0)
		{
			return true;
		}
		if(amount<0)
		{
			Debug.LogException(new System.Exception("Could not spend negative amount of money"));
			return false;
		}
		if(useMilk)
		{
			// When the balance is too small, the method returns false and nothing changes or is
			// saved.
			if (amount <= milk )
			{
				res = true;
				milk -= amount;
				FacebookCatManager.instance.SaveResourcesToDB();
			}
		}else
		{
			if (amount <= coin)
			{
				res = true;
				coin -= amount;
				FacebookCatManager.instance.SaveResourcesToDB();
			}
		}
		return res;
	}
	public void AddMoney(bool useMilk, int amount, bool saveResourcesToDb = true)
	{
		if(amount<0)
		{
			Debug.LogException(new System.Exception("Could not add negative amount of money"));
			return;
		}
		if(useMilk)
		{
			milk += amount;
		}else
		{
			coin += amount;
		}
		if(saveResourcesToDb)
		{
			FacebookCatManager.instance.SaveResourcesToDB();
		}
	}
	#endregion
	#region MonoBehaviour events
	public void UpdateLabels()
	{
		if (coinLabel != null)
		{
			coinLabel.text = _coin.ToString();
		}
		if (milkLabel != null)
		{
			milkLabel.text = _milk.ToString();
		}
	}	
	void Awake() {
		 // First run means both keys are absent. The setters write both keys, so later launches
		 // skip the starter grant.
		 if (CheckFirstRun()) {
			GiveStarterResources ();
		}
	}
	// Use this for initialization
	void Start () {
		coin = GetSavedCoin();
		milk = GetSavedMilk();
		// instance is assigned only here, after both balances are loaded, not in Awake.
		instance = this;
		FacebookCatManager.instance.LoadResourcesFromDB();
	}
	private bool CheckFirstRun ()
	{
		return (!PlayerPrefs.HasKey(milkKey) && !PlayerPrefs.HasKey(coinKey));
	}

	private void GiveStarterResources ()
	{
		coin = starterCoins;
		milk = starterMilk;
	}
	void OnEnable()
	{

		UpdateLabels();
	}
	void Update()
	{
	}
	#endregion
	#region singletone related code
	public static MoneyManager instance;
	#endregion
}
