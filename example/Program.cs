using System;

// Starts the game as the player does: the splash scene first, then the frames, driven by typed lines.
public static class Program
{
	public static int Main(string[] args)
	{
		Host.Start(Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "player.prefs.json");
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!Host.Execute(line))
				return 0;
		}
		Host.Execute("quit");
		return 0;
	}
}
