/*
 * Component holding a public Transition flag and a private Transform field.
 */
using UnityEngine;

public class FloorItem : MonoBehaviour {
	public bool Transition;
	private Transform _transform;
}
