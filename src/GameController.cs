using UnityEngine;

public class GameController : MonoBehaviour
{
	public static GameController instace;

	// The point where the run starts
	public Vector3 posStart;

	[HideInInspector]
	public bool isMagicBoxGenerated;

	void Awake()
	{
		instace = this;
	}
}
