using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mystery box: the first tap rolls a bonus, grants it and opens the chest. A later tap, after the
/// lid animation ends, removes the prize and restores the camera.
/// </summary>
public class MysteryBox : MonoBehaviour
{
    // класс для задания настроек анимации
    [Serializable]
    public class BonusAnimation
    {
        public MagicBoxGenerator.MagicBoxBonus type; // тип бонуса

        public GameObject gameobject; // объект для работы с анимацией
        public float endPosition; // позиция до которого нужно смещать
        public float endScale; // размер до которого нужно увеличить
        public float startScale; // начтальный размер
    }

    public List<BonusAnimation> animations = new List<BonusAnimation>(); // список с настройками анимации

    public GameObject magicBoxPref; // префаб содержащий сам сундук и анимацию для него
	public GameObject label;

    private MagicBoxGenerator bonusGenerator; // обьект для поиска бонуса
    private bool isAnimation = false; // флаг проигрывания анимации
    private Animation boxAnimation; // анимация для открывания крышки сундука
    [HideInInspector]
    public bool boxOpen = false; // флаг того что сундук уже открыт

    public Vector3 cameraPos = new Vector3(0, 0, -1.5f); // позиция устанавливаемая для камеры в случае с 3д бонусом
    public Quaternion cameraRotation = Quaternion.identity; // поворот устанавливаемый для камеры в случае с 3д бонусом
    public float cameraFOV = 80; // угол обзора устанавливаемый для камеры в случае с 3д бонусом

    private BonusAnimation animator = null; // обьект анимации текущего бонуса
    private MagicBoxGenerator.BonusChance rndBonus; // обьект бонуса (тип и количество)
    private Transform prize; // трансформ содержащий выдаваемый бонус

    [HideInInspector]
    public Vector3 prevCameraPos; // предыдущая позиция камеры (для восстановления после закрытия)
    [HideInInspector]
    public Quaternion prevCameraRotation; // предыдущий поворот камеры (для восстановления после закрытия)
    [HideInInspector]
    public float prevCameraFOV; // предыдущий угол обзора камеры (для восстановления после закрытия)
    // Используется для инициализации необходимых переменных при запуске сцены
    void Awake()
    {
        // Берем скрипт содержащий возможные варианты бонусов и вероятности выпадения
        bonusGenerator = gameObject.GetComponent<MagicBoxGenerator>();
        boxOpen = false;
    }

    void Update()
    {
        // Если была нажата кнопка мыши или произошло касание экрана
        // то переходим либо к открытию сундука либо закрытию окошка бонуса
        if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            OnClick();
        }
        // если в анимации заданы параметры смещения и/или увеличения бонуса
        // то производим соответствующие преобразования
        if (animator != null && prize != null && isAnimation)
        {
            // The prize eases upward toward endPosition and grows toward endScale at
            // frame-rate-scaled rates.
            if (prize.localPosition.y < animator.endPosition)
            {
                prize.localPosition = Vector3.Lerp(prize.localPosition, prize.localPosition + new Vector3(0, animator.endPosition, 0), Time.deltaTime * 0.8f);
            }
            if (prize.localScale.z < animator.endScale)
            {
                prize.localScale = Vector3.Lerp(prize.localScale, new Vector3(animator.endScale, animator.endScale, animator.endScale), Time.deltaTime * 0.7f);
            }
        }
    }
	
	/// <summary>
	/// Start animation
	/// </summary>
    public void Play()
    {
        Debug.Log(transform.position);
        boxAnimation = magicBoxPref.GetComponentInChildren<Animation>();
		boxAnimation.Play();
    }

    // Срабатывает при нажатии на сундект или продолжение (если предыдущий клик не закончен)
    public void OnClick()
    {
        if (!isAnimation && !boxOpen)
        {
            SoundManager.PlaySFX(SoundManager.Load("magicbox"));
            GenerateItem();
			label.GetComponent<UILabel>().text = Localization.Get(rndBonus.text);
			label.SetActive(true);
			Play();
            boxOpen = true;
            isAnimation = true;
        }
        else if (!boxAnimation.isPlaying && boxOpen && GameAttribute.gameAttribute.MysteryBoxUI)
        {
            Destroy(prize.gameObject);
            GameAttribute.gameAttribute.MysteryBoxUI = false;

            Camera.main.transform.position = prevCameraPos;
            Camera.main.transform.rotation = prevCameraRotation;
            Camera.main.fieldOfView = prevCameraFOV;
        }
    }

	// Generation bonus..
    public void GenerateItem()
    {
        rndBonus = bonusGenerator.GetRandomBonus();
        Debug.Log(rndBonus.type);
        Debug.Log(rndBonus.count);
        foreach (var t in animations)
        {
            if (t.type == rndBonus.type)
            {
                // When no animation entry matches the rolled type, animator stays at the previous
                // value or null, and the Instantiate below fails when it is null.
                animator = t;
                break;
            }
        }
        prize = ((GameObject)Instantiate(animator.gameobject, Vector3.zero, Quaternion.identity)).transform;
        prize.parent = magicBoxPref.transform;
        prize.localPosition = Vector3.zero;
        prize.localRotation = Quaternion.identity;
        prize.localScale = new Vector3(animator.startScale, animator.startScale, animator.startScale);

        var rotate = prize.GetComponent<RotateModel>();
        if (rotate != null)
        {
            rotate.rotationSpeed = 2;
        }
        // The reward is granted as soon as the roll is made, before any animation plays. Null
        // grants nothing.
        switch (rndBonus.type)
        {
            case MagicBoxGenerator.MagicBoxBonus.Coin:
				MoneyManager.instance.AddMoney(false, rndBonus.count);
                break;
            case MagicBoxGenerator.MagicBoxBonus.Milk:
				MoneyManager.instance.AddMoney(true, rndBonus.count);
                break;
			case MagicBoxGenerator.MagicBoxBonus.Start:
				Boosters.AddBoosters(Boosters.Booster.START, rndBonus.count);
				break;
			case MagicBoxGenerator.MagicBoxBonus.SuperStart:
				Boosters.AddBoosters(Boosters.Booster.SUPER_START, rndBonus.count);
				break;
			case MagicBoxGenerator.MagicBoxBonus.DoubleCoins:
				Boosters.AddBoosters(Boosters.Booster.DOUBLE_COINS, rndBonus.count);
				break;
			case MagicBoxGenerator.MagicBoxBonus.GoldenRain:
				Boosters.AddBoosters(Boosters.Booster.GOLDEN_RAIN, rndBonus.count);
				break;
        }
    }
}
