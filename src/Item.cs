using System.Collections;
using UnityEngine;

/// <summary>
/// Anything placed on the track: coins, bonuses, the magic box, obstacles and decorations.
/// </summary>
public class Item : MonoBehaviour
{
	public enum TypeItem
	{
		Null, Coin, Bonus, MagicBox, ItemJump, ItemMagnet, ItemSprint, ItemInvertor, ItemMultiply, Moving_Obstacle
	}

	public TypeItem typeItem;
	public bool isObstacle;

	// The model that is shifted and turned at random when the item is placed
	public GameObject RandomMoveObject;
	public Vector3 PositionRandomMin;
	public Vector3 PositionRandomMax;
	public float RotationRandomPeriod;

	public float speedMove;
	public string sfxName;
	[HideInInspector]
	public AudioSource itemAudio;

	// Pulls the item to the target until a contact collects it
	public IEnumerator UseAbsorb(GameObject target, float speed)
	{
		while (gameObject.activeInHierarchy && target.activeInHierarchy)
		{
			transform.position = Vector3.MoveTowards(transform.position, target.transform.position, speed * 20f * Time.deltaTime);
			yield return null;
		}
	}
}
