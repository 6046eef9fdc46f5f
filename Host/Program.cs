using System;

// The program's start: plays the host's part (Unity) for the game's scripts.
public static class Program
{
	// args: [--seed N] starts the engine's random generator from N instead of 0.
	public static int Main(string[] args)
	{
		int seed = GameHost.DefaultSeed;
		int at = Array.IndexOf(args, "--seed");
		if (at >= 0 && at + 1 < args.Length) seed = int.Parse(args[at + 1]);
		System.Console.WriteLine("Game host: version " + GameVersion.MakeString());
		return GameHost.Run(System.Console.In, System.Console.Out, seed);
	}
}
