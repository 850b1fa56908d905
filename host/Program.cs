// The example host: does Unity's part for the game's scripts. It builds the first scene, runs frames
// with the scripted input of each step (the scene first settles for a gap) and prints what happens, then a dump of the live objects and
// the PlayerPrefs.
//   dotnet run --project host -- [--editor] [--prefs FILE] [--pref KEY=VALUE]... [--gap N] SCENE [STEP]...
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int gap = 30, i = 0;
		var prefs = new List<string>();
		for (; i < args.Length && args[i].StartsWith("--"); i++) {
			switch (args[i]) {
			case "--editor": Application.isEditor = true; break;
			case "--prefs": PlayerPrefs.FilePath = args[++i]; break;
			case "--pref": prefs.Add(args[++i]); break;
			case "--gap": gap = int.Parse(args[++i]); break;
			default: return Usage();
			}
		}
		if (i >= args.Length)
			return Usage();
		foreach (string p in prefs) {
			string key = p.Substring(0, p.IndexOf('=')), value = p.Substring(p.IndexOf('=') + 1);
			int n;
			if (int.TryParse(value, out n))
				PlayerPrefs.SetInt(key, n);
			else
				PlayerPrefs.SetString(key, value);
		}
		Scenes.Setup();
		EngineHost.LoadScene(args[i]);
		Run(gap);
		for (i++; i < args.Length && !EngineHost.QuitRequested; i++) {
			if (args[i].StartsWith("wait=")) {
				Run(int.Parse(args[i].Substring(5)));
				continue;
			}
			Press(args[i]);
			Run(1);
			EngineHost.SetInput(null);
			Run(gap);
		}
		Run(120);
		Dump();
		return 0;
	}

	static int Usage()
	{
		Console.Error.WriteLine("usage: dotnet run --project host -- [--editor] [--prefs FILE] [--pref KEY=VALUE]... [--gap N] SCENE [STEP]...");
		return 2;
	}

	// one frame's input: names joined by '+', mouse=X,Y, gridN=V, textN=S
	public static void Press(string step)
	{
		var names = new List<string>();
		var grid = new Dictionary<int, int>();
		var text = new Dictionary<int, string>();
		foreach (string part in step.Split('+')) {
			int eq = part.IndexOf('=');
			if (part.StartsWith("mouse=")) {
				string[] xy = part.Substring(6).Split(',');
				EngineHost.MousePosition = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0);
			} else if (part.StartsWith("grid") && eq > 0)
				grid[int.Parse(part.Substring(4, eq - 4))] = int.Parse(part.Substring(eq + 1));
			else if (part.StartsWith("text") && eq > 0)
				text[int.Parse(part.Substring(4, eq - 4))] = part.Substring(eq + 1);
			else
				names.Add(part);
		}
		EngineHost.SetInput(names, grid, text);
	}

	static void Run(int frames)
	{
		for (int f = 0; f < frames && !EngineHost.QuitRequested; f++)
			EngineHost.Step();
	}

	static void Dump()
	{
		Console.WriteLine("== objects");
		foreach (GameObject go in EngineHost.LiveObjects()) {
			string line = EngineHost.PathOf(go) + " " + go.transform.position;
			TextMesh tm = go.GetComponent<TextMesh>();
			if (tm != null && tm.text != "")
				line += " text=\"" + tm.text + "\"";
			if (go.renderer != null && go.renderer.sharedMaterial != null)
				line += " color=" + go.renderer.sharedMaterial.color;
			MetaData md = go.GetComponent<MetaData>();
			if (md != null)
				line += " meta=" + md.str;
			Entity e = go.GetComponent<Entity>();
			if (e != null && e.data != null)
				line += " entity=" + e.data.type.Name + " " + e.data.position;
			Console.WriteLine(line);
		}
		Console.WriteLine("== prefs");
		foreach (var kv in PlayerPrefs.Entries)
			Console.WriteLine(kv.Key + "=" + (kv.Value.Length > 100 ? kv.Value.Substring(0, 100) + "... (" + kv.Value.Length + " characters)" : kv.Value));
	}
}
