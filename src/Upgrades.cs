/*
 * Stores each bonus's bought level in PlayerPrefs under "Bonus_" plus the enum name, and prices
 * the next level by doubling.
 */
using UnityEngine;

public class Upgrades
{
    public enum Bonuses
    {
        JUMP = 0,
        MAGNET = 1,
        SPRINT = 2,
        INVERTOR = 3,
        MULTIPLY = 4, 
    };

    public const int bonusesLevels = 10;

    //bought bonuses property
    private static string GetBonusKey(Bonuses bonus)
    {
        return "Bonus_" + bonus.ToString();
    }

    public static int GetBonusLevel(Bonuses bonus)
    {
		return PlayerPrefs.GetInt(GetBonusKey(bonus), 0);
    }

    public static void SetBonusLevel(Bonuses bonus, int level)
    {
        if (0 <= level && level <= bonusesLevels)
            PlayerPrefs.SetInt(GetBonusKey(bonus), level);
        else
            Debug.LogError("Incorrect bonus level value is given");
    }

    public static int GetBonusPrice(Bonuses bonus, int newLevel)
    {
        // Valid new levels are 0 to 9, and the price is the same for every bonus: level 0 costs
        // 500, level 3 costs 4000 and level 9 costs 256000.
        if (0 <= newLevel && newLevel < bonusesLevels)
            return 500 << newLevel;
        else 
        {
            Debug.LogError("Incorrect new level value is given");
            return 0;
        }
    }
}
