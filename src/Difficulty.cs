/// <summary>
/// Mission difficulty; the values index the difficulty toggles and the mission prizes.
/// </summary>
public enum Difficulty
{
	Easy = 0,
	Normal = 1,
	Hard = 2,
}
