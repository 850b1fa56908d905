/*
 * A lazily built singleton that loads the world graph and each world's level tree from resources,
 * then answers lock, completion and navigation queries over them. Universe nodes are world names,
 * its edges say which worlds precede which, and each world's tree lists its level names. Level
 * state is delegated to OrbManager and world state is derived from its levels. Whole-game flags
 * and per-name completion keys live in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

public class LevelAccessManager
{
	public const bool IsDemo = true;
    const string universepath = "LevelStructure/Demo";

	public const string gameoverstring = "demogameover";
	public const string endinglevel = "Ending2_Demo";
	
	LevelAccessManager() {
        // Worlds are keyed by Universe node names, so Universe must load first, and the level list
        // and resource check below both need Worlds filled.
        Universe = new TreeStructure(universepath);

		Worlds = new Dictionary<string, TreeStructure>();
		foreach(string areaname in Universe.nodes) {
			string treepath = "LevelStructure/Worlds/"+areaname;
			TreeStructure tree = new TreeStructure(treepath);

			Worlds.Add(areaname, tree);
		}
        
		PopulateLevelList();
		CheckLevelsExist();
	}

	static LevelAccessManager instance = null;
	
	public TreeStructure Universe;
	public Dictionary<string, TreeStructure> Worlds;
	public List<string> Levels;

	bool IsWorldName(string areaname)
	{
		return Universe.nodes.IndexOf(areaname)>=0;
	}

	/// <summary>
	/// Builds the browsable list from the level names of every world that contain no '~'. The names
	/// are lower-cased, added through AddUnique and sorted alphabetically.
	/// </summary>
	List<string> LevelList()
	{
		List<string> list = new List<string>();
		foreach(TreeStructure world in Worlds.Values) {
			foreach(string node in world.nodes) {
				if(node.IndexOf('~')==-1) {
                    list.AddUnique(node.ToLower());
				}
			}
		}
		list.Sort();
		return list;
	}
	
	/// <summary>
	/// Lists the TextAssets under Resources/Levels whose lower-cased name is absent from LevelList,
	/// reloading those resources on every call.
	/// </summary>
	List<string> UnlistedLevelList()
	{
		List<string> list = LevelList();
        Object[] files = Resources.LoadAll("Levels", typeof(TextAsset));
        List<string> unlistedFiles = new List<string>();

        foreach (Object nfile in files)
        {
            TextAsset tfile = (TextAsset)nfile;
            string name = tfile.name.ToLower();
            if (list.IndexOf(name) == -1)
                unlistedFiles.Add(name);
        }
		Debug.Log("uninclindedlevelcount = "+unlistedFiles.Count);
		return unlistedFiles;
	}
	
	/// <summary>
	/// The list is rebuilt on every call, and an empty list makes list[0] throw.
	/// </summary>
	public static string GetFirst(bool complement) {
		LevelAccessManager instance = Get();
		List<string> list = complement?instance.UnlistedLevelList():instance.LevelList();
		return list[0];
	}
	
	public static string GetNext(string name, bool complement) {
		LevelAccessManager instance = Get();
		List<string> list = complement?instance.UnlistedLevelList():instance.LevelList();
        int index = list.IndexOf(name.ToLower());
        // A name not in the list gives index -1, so GetNext returns the first entry; at the end it
        // stays on the last. With [a,b,c], "c" gives "c" and "x" gives "a".
        index = Mathf.Min(index + 1, list.Count - 1);
		return list[index];
	}
	
	public static string GetPrevious(string name, bool complement) {
		LevelAccessManager instance = Get();
		List<string> list = complement?instance.UnlistedLevelList():instance.LevelList();
        int index = list.IndexOf(name.ToLower());
        // Clamped at 0, so both the first entry and unknown names map to the first entry.
        index = Mathf.Max(index - 1, 0);
		return list[index];
	}

	/// <summary>
	/// Unlocks everything, then removes the finished-game flag and two specific completion keys so
	/// that they read as unset.
	/// </summary>
	public static void SetupForFinish() {
		UnlockAll();
		PlayerPrefs.DeleteKey(gameoverstring);
		PlayerPrefs.DeleteKey("iscompleted:Half Sided");
		PlayerPrefs.DeleteKey("iscompleted:EditorScene~DoubleSide");
	}

	public static void UnlockAll()
	{
		PlayerPrefs.SetInt("hassavegame",1);
		PlayerPrefs.SetInt("gameover",1);
		PlayerPrefs.SetInt(gameoverstring,1);

		LevelAccessManager instance = Get();
		foreach(string levelname in instance.Levels) {
			PlayerPrefs.SetInt("iscompleted:"+levelname, 1);
			PlayerPrefs.SetInt("isplayed:"+levelname, 1);
		}
		foreach(string worldname in instance.Universe.nodes) {
			PlayerPrefs.SetInt("iscompleted:"+worldname, 1);
			PlayerPrefs.SetInt("isplayed:"+worldname, 1);
		}
	}

	/// <summary>
	/// Level and world keys are set to 0 rather than deleted, while the three whole-game flags are
	/// removed.
	/// </summary>
	public static void ResetSaveData() {
		PlayerPrefs.DeleteKey("hassavegame");
		PlayerPrefs.DeleteKey("gameover");
		PlayerPrefs.DeleteKey(gameoverstring);
		LevelAccessManager instance = Get();
		foreach(string levelname in instance.Levels) {
			PlayerPrefs.SetInt("iscompleted:"+levelname, 0);
			PlayerPrefs.SetInt("isplayed:"+levelname, 0);
		}
		foreach(string worldname in instance.Universe.nodes) {
			PlayerPrefs.SetInt("iscompleted:"+worldname, 0);
			PlayerPrefs.SetInt("isplayed:"+worldname, 0);
		}
	}
	
	public bool IsLocked(string areaname)
	{ // works for worlds and levels.
		if(IsWorldName(areaname)) {
			// is locked if any preceding node is incomplete
			int index = Universe.nodes.IndexOf(areaname);
			// Edge e runs from node e.x to node e.y, so a world is locked while any world with an
			// edge into it is incomplete. A world with no incoming edge is never locked.
			foreach(Pair<int> e in Universe.edges) {
				if(e.y==index) {
					if(!IsCompleted(Universe.nodes[e.x])) {
						return true;
					}
				}
			}
			return false;
		} else {
			return OrbManager.IsLocked(areaname);
		}
	}

	public bool IsGameFinished() {
		return PlayerPrefs.GetInt(gameoverstring,0)==1;
	}

	/// <summary>
	/// Becomes false once the finished-game flag is stored, so it reports only the first full
	/// completion.
	/// </summary>
	public bool IsUniverseCompletedForTheFirstTime() {
		if(PlayerPrefs.GetInt(gameoverstring,0)==1) {
			return false;
		}
		foreach(string areaname in Universe.nodes) {
			if(!IsCompleted(areaname)) return false;
		}
		return true;
	}
	
	public bool IsCompleted(string areaname)
	{ // works for worlds and levels.
		if(IsWorldName(areaname)) {
			// only condition for world completion is if each level in it has been completed
			TreeStructure tree = Worlds[areaname];
			// Recurses once per level name, so a world with no levels counts as completed.
			foreach(string levelname in tree.nodes) {
				if(!IsCompleted(levelname)) {
					return false;
				}
			}
			return true;
		} else {
			return OrbManager.IsCompleted(areaname);
		}
	}

	public string GetAssociatedWorld(string level_name) {
		foreach(string worldname in Worlds.Keys) {
			TreeStructure tree = Worlds[worldname];
			foreach(string node in tree.nodes) {
				if(node == level_name) {
					return worldname;
				}
			}
		}
		// Names that belong to no world are returned unchanged.
		return level_name; // assume it is a world anyway
	}

	public bool WorldExists(string level_name) {
		for(int i=0; i<Universe.nodes.Count; i++) {
			if(Universe.nodes[i] == level_name) {
				return true;
			}
		}
		return false;
	}
	
	public static LevelAccessManager Get()
	{
		if(instance == null) {
			instance = new LevelAccessManager();
		}
		return instance;
	}
	
	void PopulateLevelList()
	{
		Levels = new List<string>();
		foreach(string worldname in Worlds.Keys) {
			TreeStructure tree = Worlds[worldname];
			foreach(string node in tree.nodes) {
				// Duplicates are logged and still added, so Levels can hold the same name twice.
				if(Levels.Contains(node)) {
					Debug.LogError("level name \""+node+
					                 "\" exists more than once somewhere other than "+(worldname)+".");
					FindWorldOf(node);
				}
				Levels.Add(node);
			}
		}
	}

	string FindWorldOf(string level_name) {
		foreach(string worldname in Worlds.Keys) {
			TreeStructure tree = Worlds[worldname];
			foreach(string node in tree.nodes) {
				if(node == level_name) {
					return worldname;
				}
			}
		}
		Debug.LogError("world of "+level_name+" not found :( ");
		return string.Empty;
	}

	void CheckLevelsExist()
	{
		foreach(string level in Levels) {
			if(level.Contains("~")) continue; // special case; level only loads in a token sub-level
			string levelresourcepath = "Levels/"+level;
			Object pfab = Resources.Load(levelresourcepath);
			if(pfab == null) {
				Debug.LogError("Level \""+levelresourcepath+"\" not found.");
			}
		}
	}
	
	/// <summary>
	/// Returns -1 after logging an error when n is not in Levels.
	/// </summary>
	int LevelIndex(string n) {
		int index = Levels.IndexOf(n);
		if(index==-1) {
			Debug.LogError("level with name \""+n+"\" not found");
		}
		return index;
	}
}
