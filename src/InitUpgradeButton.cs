/*
 * Drives one upgrade button. Awake finds the child widgets once, and OnEnable reads the stored
 * level for the bonus and refreshes the progress bar and price. BuyUpgrade spends money, raises
 * and stores the level, refreshes and saves resources, or opens the shop when spending fails.
 */
using UnityEngine;

public class InitUpgradeButton : MonoBehaviour
{
	public Upgrades.Bonuses bonus;

	private UILabel price;
	private UISprite icon;
	private UIProgressBar progress;
	private UIButtonScale scale;
	
	private bool correctRefs;
	private bool buyButtonEnabled;

	private int level;
	private int nextLevelPrice;

	void Awake ()
	{
		progress = GetComponentInChildren<UIProgressBar>();
		price = GetComponentInChildren<UILabel>();
		scale = GetComponentInChildren<UIButtonScale>();

		var allSprites = GetComponentsInChildren<UISprite>();
		foreach (var sprite in allSprites)
		{
			var name = sprite.gameObject.name;
			if (name.Equals("UpgradeIcon"))
			{
				icon = sprite;
			}
		}

		// When any reference is missing, refreshing is skipped, so a prefab that doesn't match
		// logs an error instead of touching null widgets.
		correctRefs = (progress != null && icon != null && price != null && scale != null);
		
		if (!correctRefs)
		{
			Debug.LogError("Script is inconsistent with prefab structure");
		}
	}

	void OnEnable()
	{
		level = Upgrades.GetBonusLevel(bonus);
		UpdateLevelDependentInfo();
	}

	private void UpdateLevelDependentInfo()
	{
		if (correctRefs)
		{
			SetProgress();
			SetPrice();
		}
	}

	public void BuyUpgrade()
	{
		// Only SetPrice sets this flag, so clicks are ignored from level 10 on.
		if (!buyButtonEnabled)
			return;

		if (MoneyManager.instance.SpendMoney(false, nextLevelPrice))
		{
			level++;
			Upgrades.SetBonusLevel(bonus, level);
			UpdateLevelDependentInfo();

			FacebookCatManager.instance.SaveResourcesToDB();
		}
		else
		{
			TitlePanelsManager.instance.ShowShop();
		}
	}

	private void SetProgress()
	{
		var values = new float[11] { 0f, 0.076f, 0.152f, 0.238f, 0.324f, 0.419f, 0.533f, 0.638f, 0.752f, 0.857f, 1f };
		// The level indexes an eleven-step table: level 0 shows an empty bar, level 3 shows 0.238
		// and level 10 a full bar.
		progress.value = values[level];
	}

	private void SetPrice()
	{
		// Levels 0 to 9 have a next price, while higher levels show dashes and hide the price's
		// parent object.
		if (0 <= level && level < 10)
		{
			nextLevelPrice = Upgrades.GetBonusPrice(bonus, level);
			price.text = nextLevelPrice.ToString();
			SetBuyButtonEnabled(true);
		}
		else
		{
			price.text = "---";
			SetBuyButtonEnabled(false);
		}
	}

	private void SetBuyButtonEnabled(bool enabled)
	{
		scale.enabled = enabled;
		buyButtonEnabled = enabled;
		NGUITools.SetActive(price.parent.gameObject, enabled);
	}
}
