using System;

// The program's start: plays the host's part (Unity) for the game's scripts.
public static class Program
{
	public static int Main(string[] args)
	{
		System.Console.WriteLine("Game host: version " + GameVersion.MakeString());
		return GameHost.Run(System.Console.In, System.Console.Out);
	}
}
