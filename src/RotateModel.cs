/*
 * Spins the object about its local up axis by rotationSpeed degrees every frame, so the speed
 * depends on frame rate.
 */
using UnityEngine;

public class RotateModel : MonoBehaviour
{
	public float rotationSpeed;

	void Update()
	{
		transform.Rotate(Vector3.up, rotationSpeed);
	}
}
