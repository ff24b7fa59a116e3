using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MagicBoxGenerator : MonoBehaviour
{
	//масива  для хранения бонусов
	public List<BonusChance> bonuses = new List<BonusChance>();

	//возвращает случайный бонус с учетом вероятности
	public BonusChance GetRandomBonus()
	{
		// общая сумма вероятностей
		float normalChance = 0;
		// Weighted pick: the draw is uniform over the sum of all chances, and each bonus owns its
		// own slice. With chances 1 and 3, a draw of 2.5 picks the second bonus.
		foreach (var bonus in bonuses)
		{
			normalChance += bonus.chance;
		}
		// случайное число от 0 до общей суммы вероятностей
		float rndValue = UnityEngine.Random.Range(0.0f, normalChance);
		// полезная часть вероятности, частью (если число из
		// предыдущего шага попал в этот интервал)
		normalChance = 0;
		foreach (var bonus in bonuses)
		{
			normalChance += bonus.chance;
			if (rndValue < normalChance)
			{
				return bonus;
			}
		}
		// When the list is empty or every chance is zero, a blank bonus is returned with the type
		// Null.
		return new BonusChance();
	}

	//перечйсление всех возможных бонусов
	public enum MagicBoxBonus
	{
		Null, Coin, Milk, Start, SuperStart, DoubleCoins, GoldenRain
	}

	//структура для хранения информации о бонусе, его вероятностии и количестве
	[Serializable]
	public class BonusChance
	{
		public MagicBoxBonus type; //тип бонуса
		public int count; // количество
		public float chance; // вероятность
		public string text; // текст для показа
	}
}
