// Part of the player (the start): the console program. Usage: Player [--data DIR] [SCRIPT]
// It starts the game on DIR (default: a fresh temp folder) and runs the commands of SCRIPT, or of standard input.
using System;
using System.IO;

namespace PlayerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = null;
			string script = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (script == null && !args[i].StartsWith("--")) script = args[i];
				else
				{
					Console.Error.WriteLine("usage: Player [--data DIR] [SCRIPT]");
					return 2;
				}
			}
			if (script != null && !File.Exists(script))
			{
				Console.Error.WriteLine("no script file " + script);
				return 2;
			}

			Player player = Player.Start(data);
			Console.Out.WriteLine("data folder: " + player.DataFolder);
			using (TextReader commands = script != null ? new StreamReader(script) : Console.In)
				player.Run(commands, Console.Out);
			return 0;
		}
	}
}
