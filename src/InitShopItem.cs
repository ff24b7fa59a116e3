/*
 * Shows and sells one shop entry: Awake copies the public fields into the labels and sprites, and
 * Buy either requests a store purchase of productId for milk items or spends price and adds count
 * otherwise; call Refresh again after changing fields.
 */
using UnityEngine;

public class InitShopItem : MonoBehaviour
{
		public string price;
		public int count;
		public bool milk;
		public string text;
		public string productId;

		public UILabel priceLabel;
		public UILabel countLabel;
		public UILabel centerLabel;
		public UISprite itemResource;
		public UISprite priceResource;

		private void Awake()
		{
				Refresh();
		}

		private string GetPriceString()
		{
				return string.Format(milk ? "{0}" : "{0}", price);
		}

		public static string GetCountString(int count)
		{
				return string.Format("x{0}", count);
		}

		public void Refresh()
		{
				priceLabel.text = this.GetPriceString();
				countLabel.text = GetCountString(count);
				centerLabel.text = text;

				// Milk items get the milk icon and hide the price icon; all others show the coin
				// icon.
				itemResource.spriteName = milk ? "icn_resource_milk" : "icn_resource_coin";
				priceResource.enabled = !milk;
		}

		public void Buy()
		{
				if (milk) {
						// The flag is set before the request, so further taps send no second
						// purchase while it stays true.
						if (!StoreKitExternalManager.instance.blockButton) {
								StoreKitExternalManager.instance.blockButton = true;
								StoreKitExternalManager.instance.purchaseProduct(productId);
						}
				} else {
						// price must hold an integer, since int.Parse throws otherwise; count is
						// added only if spending succeeds.
						if (MoneyManager.instance.SpendMoney(true, int.Parse(price))) {
							StatisticsManager.logCoinsPurchase(price.ToString(),count.ToString(),"undefined");
								MoneyManager.instance.AddMoney(false, count, true);
						}
				}
		}
}
