using UnityEngine;
using Prime31;

public class StoreKitCatEventListener : MonoBehaviour
{

}
