/*
 * Drives the player character each frame. Update moves it forward at run or sprint speed, eases it
 * sideways toward the chosen lane, applies gravity, shrinks the collider while rolling and writes
 * the distance travelled into the shared GameAttribute. Swipes go from CheckInput to Action, which
 * jumps, rolls or changes the lane index. Trigger contacts add coins, mark the magic box, start
 * timed bonus coroutines or call Die on obstacles. Die sets life to zero, which halts Update until
 * Continue buys a new life and has FloorGenerator rebuild from the death point. Once the mission
 * is complete, FinishLevel shows the magic box, rate and level-end panels in that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cat: runs forward, acts on swipes, collects items and ends the run.
/// </summary>
public class Controller : MonoBehaviour
{
	/// <summary>
	/// Null means no swipe was recognised this frame.
	/// </summary>
	public enum DirectionInput
	{
		Null, Up, Down, Left, Right
	}

	public static Controller instace;

	public float speed = 10f;
	public float laneSpeed = 10f;
	public float laneWidth = 1.4f;
	public int lanesCount = 3;
	public float jumpSpeed = 10f;
	public float gravity = 30f;
	public float rollTime = 0.6f;
	public float swipeLength = 50f;
	public float bonusTime = 10f;
	// Added to bonusTime for each level of the bonus's upgrade
	public float upgradeTime = 2f;
	// Used while the Jump and Sprint bonuses run
	public float bonusJumpSpeed = 14f;
	public float sprintSpeed = 16f;
	// Milk spent on a continue
	public int continuePrice = 1;
	public GameObject magnet;

	[HideInInspector]
	public DirectionInput directInput;
	[HideInInspector]
	public bool blockInput;
	[HideInInspector]
	public Vector3 currentPosCharacter;
	[HideInInspector]
	public float progressInPercent;

	private BoxCollider box;
	private Vector3 boxCenter;
	private Vector3 boxSize;
	/// <summary>
	/// Lane index, from 0 to lanesCount - 1; Update turns it into a target x.
	/// </summary>
	private int lane;
	private float verticalSpeed;
	/// <summary>
	/// Time.time at which the current roll ends; the cat is rolling while Time.time is below it.
	/// </summary>
	private float rollEnd;
	private bool swipeStarted;
	private Vector2 swipeStart;
	private bool magicBoxTaken;
	private bool finished;
	/// <summary>
	/// The z where the cat died; Continue rebuilds the track from here.
	/// </summary>
	private float deathPoint;
	/// <summary>
	/// A list rather than a set, so one type can be running twice; each RunBonus removes only one
	/// entry, so the effect lasts until the last copy ends.
	/// </summary>
	private List<Item.TypeItem> bonuses = new List<Item.TypeItem>();
	/// <summary>
	/// Set on the first playing frame so the start boosters fire only once per run.
	/// </summary>
	private bool started;

	void Awake()
	{
		instace = this;
		box = GetComponent<BoxCollider>();
		boxCenter = box.center;
		boxSize = box.size;
		// Integer division picks the middle lane: 3 lanes gives lane 1, and 4 lanes gives 2.
		lane = lanesCount / 2;
	}

	void Start()
	{
		FloorGenerator.Instance.WaitForPlayerInit(transform);
	}

	void Update()
	{
		var attribute = GameAttribute.gameAttribute;
		// Checked before the playing guard, so completion is noticed even while paused; finished
		// makes FinishLevel start only once.
		if (!finished && FloorGenerator.Instance.missionComplete)
		{
			finished = true;
			StartCoroutine(FinishLevel());
		}
		if (!attribute.isPlaying || attribute.pause || attribute.life <= 0 || finished)
			return;

		if (!started)
		{
			started = true;
			// When SUPER_START is active, a single sprint runs for twice the time, even if START
			// is active too.
			if (Boosters.IsActive(Boosters.Booster.START) || Boosters.IsActive(Boosters.Booster.SUPER_START))
				StartCoroutine(RunBonus(Item.TypeItem.ItemSprint, Boosters.IsActive(Boosters.Booster.SUPER_START) ? 2 : 1));
		}
		if (!blockInput)
			Action(CheckInput());

		Vector3 position = transform.position;
		position.z += (bonuses.Contains(Item.TypeItem.ItemSprint) ? sprintSpeed : speed) * Time.deltaTime;
		// The lane is centred on x = 0: with 3 lanes and a width of 1.4, lane 0 targets -1.4, lane
		// 1 targets 0 and lane 2 targets 1.4.
		position.x = Mathf.MoveTowards(position.x, (lane - lanesCount / 2) * laneWidth, laneSpeed * Time.deltaTime);
		verticalSpeed -= gravity * Time.deltaTime;
		position.y += verticalSpeed * Time.deltaTime;
		// The ground is at y = 0, and landing clears any vertical speed left over.
		if (position.y <= 0)
		{
			position.y = 0;
			verticalSpeed = 0;
		}
		transform.position = position;

		// Rolling halves the cat's height
		bool rolling = Time.time < rollEnd;
		box.size = new Vector3(boxSize.x, rolling ? boxSize.y / 2 : boxSize.y, boxSize.z);
		// Lowering the centre by a quarter of the height keeps the bottom in place: centre 1 and
		// height 2 put the bottom at 0, and rolling gives centre 0.5 and height 1, with the bottom
		// still at 0.
		box.center = new Vector3(boxCenter.x, rolling ? boxCenter.y - boxSize.y / 4 : boxCenter.y, boxCenter.z);

		currentPosCharacter = position;
		attribute.distance = position.z - GameController.instace.posStart.z;
	}

	// The swipe of this frame
	public DirectionInput CheckInput()
	{
		// Cleared on every call, so a direction is returned only on the frame a swipe crosses the
		// threshold.
		directInput = DirectionInput.Null;
		if (Input.touchCount == 0)
			return directInput;
		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began)
		{
			swipeStarted = true;
			swipeStart = touch.position;
		}
		else if (swipeStarted)
		{
			Vector2 delta = touch.position - swipeStart;
			// Example: with swipeLength 50, a delta of (60, 20) gives Right. When both axes are
			// equal, the swipe counts as vertical.
			if (Mathf.Abs(delta.x) >= swipeLength || Mathf.Abs(delta.y) >= swipeLength)
			{
				// Cleared so one swipe gives one action, even if the finger keeps moving.
				swipeStarted = false;
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
					directInput = delta.x > 0 ? DirectionInput.Right : DirectionInput.Left;
				else
					directInput = delta.y > 0 ? DirectionInput.Up : DirectionInput.Down;
			}
			else if (touch.phase == TouchPhase.Ended)
				swipeStarted = false;
		}
		return directInput;
	}

	public void ResetInput()
	{
		directInput = DirectionInput.Null;
		swipeStarted = false;
	}

	public void Jump()
	{
		// A jump only starts on the ground, so there is no jump in mid-air.
		if (transform.position.y <= 0)
			verticalSpeed = bonuses.Contains(Item.TypeItem.ItemJump) ? bonusJumpSpeed : jumpSpeed;
	}

	// Rolls on the ground; in the air the cat drops first
	public void TryRoll()
	{
		// In the air the cat is sent down at jump speed. The roll timer starts now either way, so
		// part of the roll can pass before landing.
		if (transform.position.y > 0)
			verticalSpeed = -jumpSpeed;
		rollEnd = Time.time + rollTime;
	}

	public void Action(DirectionInput dir)
	{
		switch (dir)
		{
			case DirectionInput.Up:
				Jump();
				break;
			case DirectionInput.Down:
				TryRoll();
				break;
			case DirectionInput.Left:
				if (lane > 0)
					lane--;
				break;
			case DirectionInput.Right:
				if (lane < lanesCount - 1)
					lane++;
				break;
		}
	}

	void OnTriggerEnter(Collider col)
	{
		Item item = col.GetComponent<Item>();
		// Contacts are ignored after death or once the level is finished.
		if (item == null || GameAttribute.gameAttribute.life <= 0 || finished)
			return;

		switch (item.typeItem)
		{
			case Item.TypeItem.Coin:
				// Each multiplier doubles the coin, so with both active a coin is worth 4.
				GameAttribute.gameAttribute.coin += (bonuses.Contains(Item.TypeItem.ItemMultiply) ? 2 : 1) * (Boosters.IsActive(Boosters.Booster.DOUBLE_COINS) ? 2 : 1);
				break;
			case Item.TypeItem.MagicBox:
				magicBoxTaken = true;
				break;
			case Item.TypeItem.ItemJump:
			case Item.TypeItem.ItemMagnet:
			case Item.TypeItem.ItemSprint:
			case Item.TypeItem.ItemInvertor:
			case Item.TypeItem.ItemMultiply:
				StatisticsManager.logItemApplied(item.typeItem.ToString());
				StartCoroutine(RunBonus(item.typeItem));
				break;
			default:
				// Obstacles and unhandled types return here, so they are not despawned.
				if (item.isObstacle)
					Die();
				return;
		}
		PoolManagerHelper.Despawn(item.transform);
	}

	IEnumerator RunBonus(Item.TypeItem type, int times = 1)
	{
		UIProgressBar bar = ProgressBars.instance.GetFreeProgressBar(type);
		// The upgrade of the same name: ItemJump is JUMP
		var upgrade = (Upgrades.Bonuses)System.Enum.Parse(typeof(Upgrades.Bonuses), type.ToString().Substring(4), true);
		// Example: bonusTime 10, upgrade level 2, upgradeTime 2 and times 2 give 2 * (10 + 2 * 2)
		// = 28 seconds.
		float length = times * (bonusTime + Upgrades.GetBonusLevel(upgrade) * upgradeTime);
		bonuses.Add(type);
		NGUITools.SetActive(magnet, bonuses.Contains(Item.TypeItem.ItemMagnet));
		// The bonus ends early if its bar is hidden; with no free bar the loop never runs, and the
		// bonus is removed in the same frame.
		for (float time = 0; time < length && bar != null && bar.gameObject.activeSelf; time += Time.deltaTime)
		{
			// The bar drains from 1 to 0 over the bonus time.
			bar.value = 1 - time / length;
			yield return null;
		}
		if (bar != null)
			ProgressBars.HideProgressBar(bar);
		bonuses.Remove(type);
		NGUITools.SetActive(magnet, bonuses.Contains(Item.TypeItem.ItemMagnet));
	}

	void Die()
	{
		// Zero life stops Update and makes OnTriggerEnter ignore contacts.
		GameAttribute.gameAttribute.life = 0;
		deathPoint = transform.position.z;
		// This stops the bonus coroutines before their cleanup runs, so the bonus list, magnet and
		// bars are reset here by hand.
		StopAllCoroutines();
		bonuses.Clear();
		NGUITools.SetActive(magnet, false);
		ProgressBars.instance.HideAllProgressBars();
		GameplayPanelsManager.instance.ShowBeforeLevelEnd();
	}

	// The continue button of the before-level-end popup
	public void Continue()
	{
		// If the spend fails, the shop opens and the run stays ended.
		if (!MoneyManager.instance.SpendMoney(true, continuePrice))
		{
			GameplayPanelsManager.instance.ShowShop();
			return;
		}
		var parameters = new Dictionary<string, string>();
		parameters.Add(StatisticsManager.missionId, MissionManager.Instance.Current.missionIndex.ToString());
		parameters.Add(StatisticsManager.price, continuePrice.ToString());
		StatisticsManager.logEventWithParameters(StatisticsManager.buyContinue, parameters, false);

		// The cat is given life again, the track is cleared and rebuilt from the death point, and
		// play resumes after the countdown.
		GameAttribute.gameAttribute.life = 1;
		FloorGenerator.Instance.DestroyAllItems();
		FloorGenerator.Instance.RegeneratePatterns(deathPoint);
		FloorGenerator.Instance.CheckForTransition();
		GameplayPanelsManager.instance.ShowCountDown();
	}

	IEnumerator FinishLevel()
	{
		// Time for the prize chest to open
		yield return new WaitForSeconds(1f);
		if (magicBoxTaken)
		{
			GameplayPanelsManager.instance.ShowMagicBox();
			// Waits until the magic box panel clears the flag.
			while (GameAttribute.gameAttribute.MysteryBoxUI)
				yield return null;
		}
		// The rate prompt is asked until it is answered with yes or no
		if (PlayerPrefs.GetInt("rateApp.isRate", 0) == 0)
		{
			GameplayPanelsManager.instance.ShowRateApp();
			while (GameAttribute.gameAttribute.RateAppUI)
				yield return null;
		}
		// Shown last, after any magic box and rate prompts are closed.
		GameplayPanelsManager.instance.ShowLevelEnd();
	}
}
