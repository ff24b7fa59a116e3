using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Prime31;

public class StoreKitExternalManager : MonoBehaviour
{
	public static string GoogleIABkey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	public static List<Product> products = new List<Product>();
	public static bool canMakePayments = false;
	public static bool isServerProducts = false;
	public static bool isAppStoreProducts = false;
	public static bool isError = false;
	public static string errorText = string.Empty;
	public static int productsDate = 0;
	private static int serverProductsDate = 0;
	public static string productsString = string.Empty;
	public bool blockButton = false;
	public int confirmCounts;
	public GameObject store;
	public WWW www;
	private static StoreKitExternalManager _instance;
	public static StoreKitExternalManager instance
	{
		get
		{
			return _instance;
		}
	}
	
	public static GameObject shopPack
	{
		get
		{
			if(TitlePanelsManager.instance != null)
			{
				return TitlePanelsManager.instance.shopPack;
			}
			if(GameplayPanelsManager.instance != null)
			{
				return GameplayPanelsManager.instance.shopPack;
			}
			return null;
		}
	}

	public enum ProductType
	{
		Null,
		Coin,
		Milk
	}
	
	public class Product
	{
		public string id;
		public string name;
		public int count;
		public string price;
		public bool show;
		public bool isShow;
		public ProductType type;
		
		public Product(string _id, string _name, int _count, string _price, ProductType _type)
		{
			id = _id;
			name = _name;
			count = _count;
			price = _price;
			type = _type;
			show = (_price == null) ? false : true;
		}
	}
	
	public void setError(string text, bool show) {
		isError = true;
		errorText = text;
		GenerateShop shopGen = shopPack.GetComponent<GenerateShop>();
		if (show || shopGen.isShop) 
		{
			showError();
		}
	}

	public void showError()
	{
		Util.Log (errorText);
		if(TitlePanelsManager.instance != null)
		{
			TitlePanelsManager.instance.ShowMessage(errorText);
		}
		else
			if(GameplayPanelsManager.instance != null)
		{
			GameplayPanelsManager.instance.ShowMessage(errorText);
		}
		isError = false;
	}
	
	
	void Awake()
	{
		if (_instance == null) 
		{
			_instance = this;
			DontDestroyOnLoad(this);
		} 
		else if (_instance != this)
		{
			Destroy(gameObject);
		}
		ServicePointManager.Expect100Continue = false;
		productsDate = PlayerPrefs.GetInt("Store.ProductsDate");
		productsString = PlayerPrefs.GetString("Store.ProductsString");
	}
	
	void Start()
	{
		GoogleIAB.init(GoogleIABkey);
		GoogleIAB.enableLogging(true);
		GoogleIAB.setAutoVerifySignatures(true);

		string request = "mode=log&message=GoogleIAB areSubscriptionsSupported SKM: " + GoogleIAB.areSubscriptionsSupported().ToString();
		ServerManager.instance.GET (request, false, null, null);

		Debug.Log("StoreKit Start");
		instance.CheckTime();
	}
	
	public void CheckTime()
	{
		Util.Log("Check");
		string str = string.Empty;
		str = "mode=getProductsUpdateTime";
		ServerManager.instance.GET (str, false, TimeReceived, delegate(string text, bool show) {}, delegate() 
		                                                                              {
			if(!isServerProducts)
			{
				setProducts(new JSONObject(productsString));
			}
		});
	}
	
	public void TimeReceived(JSONObject data)
	{
		serverProductsDate = ServerManager.parseJsonInt (data);
		if(serverProductsDate > productsDate)
		{
			isServerProducts = false;
			products.Clear();
			GenerateShop.initProducts.ForEach(delegate(GameObject x) 
					{
				Destroy(x);
			});
			GetAllProducts();
		}
		else
			if(!isServerProducts)
		{
			setProducts(new JSONObject(productsString));
		}
	}
	
	public void GetAllProducts()
	{
		Util.Log("GetAll");
		string str = string.Empty;
		if(!isServerProducts)
		{
			str = "mode=getProducts&locale=" + Localization.language;
			ServerManager.instance.GET (str, false, ProductsReceive, delegate(string text, bool show)
			          {
				Util.Log(text);
			},
			                                delegate() 
			          {
				if(!isServerProducts)
				{
					setProducts(new JSONObject(productsString));
				}
			});
		}
	}
	
	private void ProductsReceive(JSONObject data)
	{
		PlayerPrefs.SetInt("Store.ProductsDate", serverProductsDate);
		PlayerPrefs.SetString("Store.ProductsString", data.ToString());
		PlayerPrefs.Save();
		productsDate = serverProductsDate;
		instance.setProducts(data);
		Util.Log ("PRODUCTS: " + products.Count);
	}

	private void setProducts(JSONObject data)
	{
		if(data == null || data.list == null || data.list.Count == 0) 
		{
			instance.setError(Localization.Get("Store.Error.EmptyProductList"), false);
			return;
		}

		Debug.Log(products.Count);
		
		foreach ( JSONObject row in data.list )
		{
			string pType = ServerManager.getJsonString(row, "type", string.Empty);
			ProductType type = ProductType.Null;
			if(pType == "milk")
			{
				type = ProductType.Milk;
			}
			else
				if(pType == "coin")
			{
				type = ProductType.Coin;
			}
			else continue;
			products.Add(new Product(
				ServerManager.getJsonString(row, "id", string.Empty),
				ServerManager.getJsonString(row, "name", pType),
				ServerManager.getJsonInt(row, "count", 0),
				ServerManager.getJsonString(row, "price", null),
				type));
		}
		Debug.Log(products.Count);
		isServerProducts = true;
		instance.RefreshShop();
		instance.MakeRequestProductData();
	}
	
	
	private IEnumerator testSet()
	{
		Debug.Log("START COR");
		int del = 50;
		while(del > 0)
		{
			if(del % 20 == 0)
			{
				Util.Log (string.Empty + del);
			}
			del--;
			yield return 0;
		}
		foreach(var p in products)
		{
			if(p.type == ProductType.Milk)
			{
				p.price = "999";
				p.show = true;
			}
		}
		instance.RefreshShop();
	}
	
	public void RefreshShop()
	{
		GenerateShop shopGen = shopPack.GetComponent<GenerateShop>();
		if(shopGen.isShop)
		{
			if(TitlePanelsManager.instance != null)
			{
				TitlePanelsManager.instance.ShowShopCall();
			}
			else
				if(GameplayPanelsManager.instance != null)
			{
				GameplayPanelsManager.instance.ShowShopCall();
			}
		}
	}
	
	public void MakeRequestProductData()
	{
		Debug.Log("!!!Req from AppServer");
		// Load products.
		List <string> productIds = new List<string>();
		foreach(var p in products)
		{
			string tid = p.id;
			if (productIds.Contains(tid) || tid == string.Empty)
				continue;
			productIds.Add(tid);
		}
#if UNITY_ANDROID
		productIds.Add ("com.brivodor.cat.pirate.product.milk.test");
		productIds.Add ("milk");
		productIds.Add ("coin");
		productIds.Add ("test");
		string msg = "mode=log&message=" + productIds.toJson();
		ServerManager.instance.GET(msg, false, null, null);
#endif
		if (Application.platform == RuntimePlatform.IPhonePlayer) 
		{

		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			GoogleIAB.queryInventory( productIds.ToArray() );
		}
		else
		{
			instance.StartCoroutine(testSet());
		}
	}
	
	public void purchaseProduct(string productId)
	{
		Debug.Log("!!!Purchase");
		if (canMakePayments)
		{
			GoogleIAB.purchaseProduct( productId );
		}
	}
	
	public void setPrices(List<GoogleSkuInfo> productList)
	{
		List<Product> buffProde = new List<Product>();
		foreach(var prod in productList)
		{
			buffProde.Add(new Product(
				prod.productId,
				string.Empty,
				0,
				prod.price,
				ProductType.Milk));
		}
		_setPrices(buffProde);
	}
	
	public void SuccessfulPurchase(GooglePurchase transaction)
	{
		GoogleIAB.consumeProduct(transaction.productId);
		_SuccessfulPurchase(transaction.productId);
	}
	
	private void _SuccessfulPurchase(string productId)
	{
		int ind = products.FindIndex(x => x.id == productId);
		if(ind == -1)
		{
			instance.setError(Localization.Get("Store.Error.UnknownPurchase"), true);
			return;
		}
		Product pro = products[ind];
		instance.setError(Localization.Get("Store.Message.SuccessfulPurchase") + pro.name, true);
		MoneyManager.instance.AddMoney(true, pro.count, true);
		StatisticsManager.logMilkPurchase (pro.price, pro.count.ToString (), pro.id);
	}
	
	
	public void _setPrices(List<Product> productList)
	{
		Debug.Log ("!!!SetPrices");
		foreach(var prod in products)
		{
			Debug.Log(prod.name + "_" + prod.id);
			int ind = productList.FindIndex(x => x.id == prod.id);
			if(ind >= 0)
			{
				prod.price = productList[ind].price;
				prod.show = true;
				Debug.Log(prod.name + ": " + prod.price);
			}
		}
		instance.RefreshShop();
	}
}
