using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// runs the host example as a user runs it, in this process, and keeps what it printed
static class HostRun
{
	static string root, dir;

	public static string Run(params string[] args)
	{
		Fresh();
		return Capture(() => Program.Main(args));
	}

	// what action printed
	public static string Capture(Action action)
	{
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try {
			action();
		} finally {
			Console.SetOut(console);
		}
		return output.ToString();
	}

	// a clean engine, as a new run of the host has, in the project's root (where Assets/Resources lies) or in
	// the temporary copy of InTempCopy
	public static void Fresh()
	{
		if (root == null) {
			root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.sln")))
				root = Path.GetDirectoryName(root);
		}
		Directory.SetCurrentDirectory(dir ?? root);
		EngineHost.Reset();
		Application.isEditor = false;
	}

	// the statics that the orb maps keep across scenes, empty as in a new process
	public static void NewProcess()
	{
		OrbManager.ZoomingIn = OrbManager.ZoomingOut = OrbManager.finishedworld = OrbManager.finishedgame = false;
		OrbManager.ZoomingOutName = UniverseSelector.zoomtarget = string.Empty;
	}

	// runs action in a temporary copy of Assets, so that what it saves leaves the project's files alone
	public static void InTempCopy(Action action)
	{
		Fresh();
		string temp = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
		foreach (string f in Directory.GetFiles("Assets", "*", SearchOption.AllDirectories)) {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(temp, f)));
			File.Copy(f, Path.Combine(temp, f));
		}
		dir = temp;
		try {
			Fresh();
			action();
		} finally {
			dir = null;
			Fresh();
			Directory.Delete(temp, true);
		}
	}

	public static Voxel Voxel { get { return GameObject.Find("Voxel").GetComponent<Voxel>(); } }
	public static EntityData Player { get { return Voxel.level.GetPlayer(); } }

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			EngineHost.Step();
	}
}
