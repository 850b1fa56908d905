/*
 * Holds global zoom-state flags and records level and world progress in PlayerPrefs under keys of
 * the form "iscompleted:" or "isplayed:" followed by a name. SetCompleted marks the current target
 * level done. If that level's world was not already done, it then checks every level in the world
 * and raises the finishedworld and possibly finishedgame flags that other scenes read. IsLocked
 * decides unlocking from the OrbSystemData edges found in the scene.
 */
using UnityEngine;

public static class OrbManager {

    private const float zoomoutcount = 3;

    public static bool ZoomingIn = false;

    // zooming out
    public static bool ZoomingOut = false;
    public static Vector3 ZoomingFromPos = Vector3.zero;
    public static Quaternion ZoomingFromRot = Quaternion.identity;
    public static string ZoomingOutName = string.Empty;

    // zooming into ending
    public static bool finishedworld = false;
    public static bool finishedgame = false;
    public static bool justcompleted = false;

    // status of game completion
    public static bool justcompletedgame = false;

    public static string GetTargetLevelFullName ()
    {
        // The target level name comes from PlayerPrefs; a non-empty test token overrides it with a
        // name prefixed by "EditorScene~".
        string ret = PlayerPrefs.GetString ("targetlevel", string.Empty);

        string token = PlayerPrefs.GetString ("targetlevel_token", string.Empty);
        if (token != string.Empty) {
            // this means the user is playing a test level from the editor
            // token specifies which file to look up, but it's not on list
            // Load from EditorScene instead.
            ret = "EditorScene~" + token;
        }

        return ret;
    }

    public static void SetCompleted ()
    {
        LevelAccessManager lam = LevelAccessManager.Get ();

        string levelfullname = GetTargetLevelFullName ();
        string worldname = lam.GetAssociatedWorld (levelfullname);

        Debug.Log ("level name " + levelfullname);
        Debug.Log ("world name " + worldname);

        ////////////////////////////////////////////////////////
        // level
        ////////////////////////////////////////////////////////

        PlayerPrefs.SetInt ("iscompleted:" + levelfullname, 1);

        ////////////////////////////////////////////////////////
        // world
        ////////////////////////////////////////////////////////

        bool worldwascompleted = PlayerPrefs.GetInt ("iscompleted:" + worldname, 0) == 1;

        // Once a world is recorded as complete, later level completions skip the whole world
        // check, so finishedworld and finishedgame are not raised again.
        if (worldwascompleted)
        {
            return;
        }

        PlayerPrefs.SetInt ("hassavegame", 1);

        TreeStructure world = lam.Worlds [worldname];

        // The world counts as complete only if every listed level has its completed flag; a single
        // zero clears the flag, and an empty node list counts as complete.
        bool completedworld = true;
        foreach (string levelname in world.nodes)
        {
            if (PlayerPrefs.GetInt ("iscompleted:" + levelname, 0) == 0)
            {
                completedworld = false;
            }
        }

        Debug.Log ("finished world : " + completedworld);
        if (completedworld)
        {
            // for the ZoomingDoneToWorld
            finishedworld = true;
            
            PlayerPrefs.SetInt ("iscompleted:" + worldname, 1);

            // The game-over key is written and finishedgame set only when the universe check
            // reports a first-time completion.
            if (lam.IsUniverseCompletedForTheFirstTime ())
            {
                // for the ZoomingDoneToEnding
                PlayerPrefs.SetInt (LevelAccessManager.gameoverstring, 1);
                finishedgame = true;
            }
        }
    }

    public static bool IsCompleted (string level)
    {
        return PlayerPrefs.GetInt ("iscompleted:" + level, 0) == 1;
    }

    public static void UnsetPlayed (string levelname)
    {
        PlayerPrefs.SetInt ("isplayed:" + levelname, 0);
    }

    public static void SetPlayed (string levelname)
    {
        PlayerPrefs.SetInt ("isplayed:" + levelname, 1);
        PlayerPrefs.SetInt ("hassavegame", 1);
    }

    public static void SetPlayed ()
    {
        string lvlname = GetTargetLevelFullName ();

        // An already played level returns without writing, so hassavegame is not touched on this
        // path.
        if (PlayerPrefs.GetInt ("isplayed:" + lvlname, 0) == 1)
        {
            return;
        }

        PlayerPrefs.SetInt ("isplayed:" + lvlname, 1);
        PlayerPrefs.SetInt ("hassavegame", 1);
    }

    public static bool IsPlayed (string level)
    {
        return PlayerPrefs.GetInt ("isplayed:" + level, 0) == 1;
    }

    public static bool IsLocked (string level)
    {
        OrbSystemData orbsystem = (OrbSystemData)UnityEngine.Object.FindObjectOfType (typeof(OrbSystemData));

        bool iscompleted = IsCompleted (level);

        // if it's completed, there's no need to calculate adjacency based unlocking
        if (iscompleted)
        {
            return false;
        }

        // determine if there's an incomplete node leading to it
        bool adjacent_to_incomplete = false;

        // A level is locked when any edge ending at it starts at an uncompleted level; with no
        // such edge it is unlocked. For example, edges A to C and B to C with only A completed
        // leave C locked.
        foreach (OrbSystemData.OrbEdge edge in orbsystem.edges)
        {
            if (edge.b.transform.name == level)
            {
                bool part_of_edge_completed = IsCompleted (edge.a.transform.name);
                if (!part_of_edge_completed)
                {
                    return true;
                }
            }
        }

        if (adjacent_to_incomplete)
            return true;

        return false;
    }
}
