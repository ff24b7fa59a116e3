/*
 * Makes an obstacle item run toward the player. It waits until the player is within 18.75 units,
 * then enables its animator, starts its sound and moves it along -z at the item's speed each
 * frame. While moving, it casts a ray backward against the Ground layer. A hit within 3.28 units
 * stops the animator and freezes the obstacle until OnDespawned clears the flags. OnSpawned and
 * OnDespawned reset the animator state for reuse.
 */
using UnityEngine;


public class MovingObstacle : MonoBehaviour
{
    const float DISTANCE_TO_GROUND = 3.28f;

    Item item;
    bool isMoving;
    bool hitIntoObstacleOrGround;
    int groundLayer;
    /// <summary>
    /// Typed as Behaviour so it can hold either an Animator or a legacy Animation and be toggled
    /// through enabled.
    /// </summary>
    Behaviour animator;
    Vector3 modelPosition;

    void Start()
    {
        item = GetComponent<Item>();
        groundLayer = LayerMask.NameToLayer("Ground");
        hitIntoObstacleOrGround = false;
        isMoving = false;
        animator = GetComponentInChildren<Animator>();
        if (animator == null)
        {
            animator = GetComponentInChildren<Animation>();
        }
        if (item != null && item.RandomMoveObject != null)
        {
            modelPosition = item.RandomMoveObject.transform.localPosition;
        }
       
        if (animator != null)
        {
            animator.enabled = false;
        }
    }

    void OnSpawned()
    {
        if (animator != null)
        {
            animator.enabled = false;
        }
    }

    void OnDespawned()
    {
        isMoving = false;
        hitIntoObstacleOrGround = false;
        if (animator != null)
        {
            animator.enabled = true;
        }
    }

    void Update()
    {
		if (hitIntoObstacleOrGround)
		{
			return;
		}

		if (item.typeItem == Item.TypeItem.Moving_Obstacle && GameAttribute.gameAttribute != null && !GameAttribute.gameAttribute.pause && GameAttribute.gameAttribute.isPlaying)
		{
			if (!isMoving)
			{
				// Example: obstacle at z 120 and player at z 102 gives 18 < 18.75, so movement
				// starts. An obstacle already behind the player also starts, since its difference
				// is negative.
				if (transform.position.z - Controller.instace.transform.position.z < 18.75f)
				{
					isMoving = true;

					if (animator != null)
					{
						animator.enabled = true;
					}
					item.itemAudio = SoundManager.PlaySFX(animator != null ? animator.gameObject : gameObject, item.sfxName);
					if (SoundManager.IsSFXMuted())
					{
						item.itemAudio.Stop();
					}
				}
			}
			else
			{
				RaycastHit hit = new RaycastHit();
				Ray ray = new Ray(transform.position + modelPosition + Vector3.up, Vector3.back); // model position
				// Converts the layer index into a single-bit mask, so the raycast only hits Ground
				// colliders.
				int layerMask = 1 << groundLayer;
				bool collision = Physics.Raycast(ray, out hit, 10.0f, layerMask);

				if (collision)
				{
					int layer = hit.collider.gameObject.layer;
					if (layer == groundLayer && hit.distance <= DISTANCE_TO_GROUND)
					{
						if (animator != null)
						{
							animator.enabled = false;
						}
						hitIntoObstacleOrGround = true;
					}
				}
				// The move still runs in the frame the ground hit is found; the early return stops
				// motion from the next frame.
				transform.Translate(Vector3.back * item.speedMove * Time.deltaTime);
				// Restarts the sound when it has ended, unless effects are muted.
				if (!item.itemAudio.isPlaying && !SoundManager.IsSFXMuted())
				{
					SoundManager.PlaySFX(item.itemAudio, item.sfxName);
				}
			}
		}
    }
}
