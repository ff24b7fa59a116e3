using UnityEngine;

public static class GamePlay
{
	public static void Register()
	{
		Engine.AddScene("GamePlay", Build);
	}

	static void Build()
	{
	}
}
