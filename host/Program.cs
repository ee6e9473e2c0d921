using System;
using System.IO;

namespace Bs.Host
{
	////-- program
	////
	//// purpose: starts the game and runs the typed commands, from standard input or from the file named by the first
	//// argument ("-" for standard input); the game's files go to the folder named by a second argument, by default the
	//// engine's (the user's local application data, "Bs"); a third argument is a start option
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataPath = Path.GetFullPath(args.Length > 1 ? args[1] : UnityEngine.EngineHost.PersistentDataPath);
			TextReader input = args.Length > 0 && args[0] != "-" ? new StreamReader(args[0]) : Console.In;

			var host = new GameHost();
			host.Start(dataPath, args.Length > 2 ? args[2] : null);
			Console.WriteLine("Bs started, game files in " + dataPath + "; type help for the commands");

			string line;
			while (!host.IsQuitting && (line = input.ReadLine()) != null)
			{
				string output = host.Execute(line);
				if (output.Length > 0)
				{
					Console.WriteLine(output);
				}
			}
			return 0;
		}
	}
}
