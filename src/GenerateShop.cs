/*
 * Builds the store's product rows each time the shop object is enabled, cloning a milk or coin
 * template for each displayable product and filling its InitShopItem from the product data. Each
 * product's isShow flag stops it from being cloned twice across enables; afterwards the templates
 * are hidden and the scroll list is laid out again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

public class GenerateShop : MonoBehaviour
{    
    public GameObject store;
    public GameObject milk;
    public GameObject coin;
    public bool isShop;
    public bool firstGeneration = true;

    /// <summary>
    /// Static, so rows cloned by every GenerateShop accumulate here.
    /// </summary>
    public static List<GameObject> initProducts = new List<GameObject>();

    void OnEnable()
    {
        isShop = true;
        GenerateProducts(StoreKitExternalManager.products);
    }

    void OnDisable()
    {
        isShop = false;
    }
    
    public void GenerateProducts(List<StoreKitExternalManager.Product> products)
    {
        // On the first run, isShow is cleared on every product in the shared
        // StoreKitExternalManager list so that each product can get a row.
        if (firstGeneration)
        {
            UnityEngine.Debug.Log("First Generate Shop");
            StoreKitExternalManager.products.ForEach(x => { x.isShow = false; });
            firstGeneration = false;
        }

        for (int i = 0; i < products.Count; i++)
        {
            // Skips products not meant for display and those that already have a row.
            if (!products[i].show || products[i].isShow)
                continue;
            
            GameObject prefab = products[i].type == StoreKitExternalManager.ProductType.Milk ? milk : coin;
            GameObject clone = (GameObject)Instantiate(prefab);
            Transform prefabTr = prefab.transform;
            Transform tr = clone.transform;
            // The clone takes the template's parent and transform so it lands in the same
            // container; localPosition then sets its place relative to that parent.
            tr.parent = prefabTr.parent;
            tr.localScale = prefabTr.localScale;
            tr.position = prefabTr.position;
            tr.localPosition = prefabTr.localPosition;
            // The name joins type and index, e.g. Milk_2.
            clone.name = products[i].type.ToString() + "_" + i.ToString();
            clone.SetActive(true);

            products[i].isShow = true;

            InitShopItem initShopItem = clone.GetComponent<InitShopItem>();
            initShopItem.price      = products[i].price;
            initShopItem.text       = products[i].name;
            initShopItem.productId  = products[i].id;
            UnityEngine.Debug.Log("NAME: " + products[i].name);
            initShopItem.count      = products[i].count;
            initShopItem.Refresh();
            initProducts.Add(clone);
        }

        milk.SetActive(false);
        coin.SetActive(false);

        MakeReposition();
    }

    void MakeReposition()
    {
        ScrollingInitHack scrollingInit = store.GetComponent<ScrollingInitHack>();
        // ScrollingInitHack lays out the newly added rows.
        scrollingInit.StartReposition(true);
    }
}
