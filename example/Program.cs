// The start: runs the game's scenes in real time and reads the player's commands, one a line,
// from standard input or a script file. See README.md for the commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		private const float FrameTime = 1f / 30;

		public static int Main(string[] args)
		{
			var options = Options.Parse(args);
			var player = new Player(options);
			var commands = new BlockingCollection<string>();
			var reader = options.Script != null ? new StreamReader(options.Script) : System.Console.In;
			new Thread(() =>
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					commands.Add(line);
				}
				commands.Add("quit");
			}) { IsBackground = true }.Start();

			player.Start();
			var clock = Stopwatch.StartNew();
			var last = 0.0;
			// Waits count the game's time, which falls behind the clock when frames run late.
			var gameTime = 0.0;
			var waitUntil = 0.0;
			// At least one frame passes between two commands, as between a player's taps.
			var framePassed = true;
			while (!Engine.QuitRequested)
			{
				Thread.Sleep(5);
				var now = clock.Elapsed.TotalSeconds;
				if (now - last >= FrameTime)
				{
					var dt = (float)Math.Min(now - last, 0.1);
					player.Frame(dt);
					gameTime += dt;
					last = now;
					framePassed = true;
				}
				string line;
				if (framePassed && gameTime >= waitUntil && commands.TryTake(out line))
				{
					framePassed = false;
					System.Console.WriteLine("> " + line);
					var words = line.Trim().Split(' ');
					if (words[0] == "quit")
					{
						break;
					}
					if (words[0] == "wait")
					{
						waitUntil = gameTime + double.Parse(words[1], CultureInfo.InvariantCulture);
						continue;
					}
					try
					{
						var output = player.Run(line);
						if (output.Length > 0)
						{
							System.Console.WriteLine(output);
						}
					}
					catch (Exception e)
					{
						System.Console.WriteLine("Command failed: " + e.Message);
					}
				}
			}
			return 0;
		}
	}
}
