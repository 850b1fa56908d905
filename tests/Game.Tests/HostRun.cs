using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// runs the host example as a user runs it, in this process, and keeps what it printed
static class HostRun
{
	static string root;

	public static string Run(params string[] args)
	{
		Fresh();
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try {
			Program.Main(args);
		} finally {
			Console.SetOut(console);
		}
		return output.ToString();
	}

	// a clean engine in the project's root, where Assets/Resources lies
	public static void Fresh()
	{
		if (root == null) {
			root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.sln")))
				root = Path.GetDirectoryName(root);
		}
		Directory.SetCurrentDirectory(root);
		EngineHost.Reset();
		Application.isEditor = false;
	}

	public static Voxel Voxel { get { return GameObject.Find("Voxel").GetComponent<Voxel>(); } }
	public static EntityData Player { get { return Voxel.level.GetPlayer(); } }

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			EngineHost.Step();
	}
}
