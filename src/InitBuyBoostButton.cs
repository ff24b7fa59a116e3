/*
 * Labels a booster shop button on Awake and, when bought, spends milk or coins, logging the
 * purchase and granting count boosters on success.
 */
using UnityEngine;

public class InitBuyBoostButton : MonoBehaviour {
	public int price;
	public int count;
	public Boosters.Booster booster;
	public UILabel labelPrice;
	public UILabel labelCount;
	public UISprite boosterIcon;
	public UISprite resource;
	public bool milk = false;

	void Awake(){
		labelCount.text = InitShopItem.GetCountString(count);
		labelPrice.text = price.ToString();
		resource.spriteName = milk ? "icn_resource_milk" : "icn_resource_coin";
	}

	public void BuyBooster(){
		if(MoneyManager.instance.SpendMoney(milk, price))
		{
			StatisticsManager.logBoosterPurchase(booster, milk, price, count, StatisticsManager.inShopPurchase);
			Boosters.AddBoosters(booster, count);
		}else{
			// When spending fails, the shop opens through the title panels outside the GamePlay
			// scene, and through the gameplay panels inside it.
			if(!Application.loadedLevelName.Equals("GamePlay"))
				TitlePanelsManager.instance.ShowShop();
			else
				GameplayPanelsManager.instance.ShowShop();
		}
	}
}
