/*
 * Pulls items toward this object when they enter its trigger, by starting each active item's
 * absorb coroutine with absorbSpeed.
 */
using UnityEngine;

public class Magnet : MonoBehaviour {

	public static Magnet instance;
	[Range (1,2)]
	public float absorbSpeed;
	public float bonusMagnetLength;
	// Use this for initialization
	void Start () {
		instance=this;
	}
	void OnTriggerEnter (Collider col)
	{
		if(col.tag=="Item")
		{
			Item item=col.GetComponent<Item>();
			if(item.gameObject.activeInHierarchy)
			{
				// Since && binds tighter than ||, coins are absorbed at any distance, while the
				// listed power-ups must lie within bonusMagnetLength of the character.
				if(item.typeItem==Item.TypeItem.Coin||Vector3.Distance(Controller.instace.currentPosCharacter,col.transform.position)<bonusMagnetLength && (item.typeItem==Item.TypeItem.ItemInvertor || item.typeItem==Item.TypeItem.ItemMagnet || item.typeItem==Item.TypeItem.ItemMultiply || item.typeItem==Item.TypeItem.ItemJump|| item.typeItem==Item.TypeItem.ItemSprint || item.typeItem==Item.TypeItem.MagicBox))
				{
					item.StartCoroutine(item.UseAbsorb(gameObject,absorbSpeed));
				}
			}
		}
	}
}
