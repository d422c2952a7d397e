// Stand-in for the engine's player executable: runs the frame loop and takes typed commands on standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Player
{
	public static class Program
	{
		const double FrameSeconds = 1.0 / 60.0;

		static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		static volatile bool inputClosed;

		public static int Main(string[] args)
		{
			Host.Start();
			Thread reader = new Thread(ReadInput);
			reader.IsBackground = true;
			reader.Name = "Player input";
			reader.Start();

			Stopwatch clock = Stopwatch.StartNew();
			while (true)
			{
				double frameStart = clock.Elapsed.TotalSeconds;
				bool closed = inputClosed;
				string line;
				while (lines.TryDequeue(out line))
				{
					string output = Host.Command(line);
					if (!string.IsNullOrEmpty(output))
					{
						Console.WriteLine(output);
					}
				}
				Host.Frame();
				if (Host.QuitRequested || closed)
				{
					break;
				}
				double wait = FrameSeconds - (clock.Elapsed.TotalSeconds - frameStart);
				if (wait > 0)
				{
					Thread.Sleep(TimeSpan.FromSeconds(wait));
				}
			}
			Host.Quit();
			Console.Out.Flush();
			// The engine ends the process, whatever threads the scripts left running.
			Environment.Exit(0);
			return 0;
		}

		static void ReadInput()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				lines.Enqueue(line);
			}
			inputClosed = true;
		}
	}
}
