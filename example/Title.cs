using UnityEngine;

public static class Title
{
	public static void Register()
	{
		Engine.AddScene("TitleScene", Build);
	}

	static void Build()
	{
	}
}
