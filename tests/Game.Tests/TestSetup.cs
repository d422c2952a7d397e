using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

// Every test runs in a fresh working folder holding a copy of the repo's gamedata/,
// as the Player runs with the repo root as its working folder.
static class TestSetup
{
	public static string RepoRoot { get; private set; }

	[ModuleInitializer]
	internal static void Init()
	{
		RepoRoot = typeof(TestSetup).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;
		string work = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(work);
		string gamedata = Path.Combine(RepoRoot, "gamedata");
		if (Directory.Exists(gamedata))
			CopyDirectory(gamedata, Path.Combine(work, "gamedata"));
		Directory.SetCurrentDirectory(work);
	}

	static void CopyDirectory(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (string sub in Directory.GetDirectories(from))
			CopyDirectory(sub, Path.Combine(to, Path.GetFileName(sub)));
	}
}
