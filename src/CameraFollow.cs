using UnityEngine;

/// <summary>
/// Main camera: follows the cat, from the start view and then from the gameplay view.
/// </summary>
public class CameraFollow : MonoBehaviour
{
	public static CameraFollow instace;

	public Transform target;
	public Vector3 startOffset;
	public Vector3 gamePlayOffset;
	public float moveTime = 1f;

	private Vector3 offset;

	void Awake()
	{
		instace = this;
		offset = startOffset;
	}

	public void MoveToGamePlayView()
	{
		LeanTween.value(gameObject, (float t) => { offset = Vector3.Lerp(startOffset, gamePlayOffset, t); }, 0f, 1f, moveTime);
	}

	void LateUpdate()
	{
		// The mystery box sets the camera itself
		if (target == null || GameAttribute.gameAttribute.MysteryBoxUI)
			return;
		transform.position = target.position + offset;
	}
}
