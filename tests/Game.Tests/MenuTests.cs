/*
 * Drives the game's scenes through HostRun with scripted keys and prefs, then checks the scene
 * that ends up loaded, the objects in it, their colours and the PlayerPrefs left behind. Run
 * expands "key*N" shorthands into repeated arguments and hands them to HostRun.Run, whose returned
 * log is searched for lines such as "scene: X", "sound: X" and "music: X". xUnit builds a new
 * MenuTests for each test, so each test starts from HostRun.NewProcess. Some tests set static
 * fields such as zoomtarget, finishedgame or finishedworld before a run, because the scene reads
 * them when it loads. Later Frames and Press calls keep driving whichever scene the last run left
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// the game's start, its menus and the world and level orbs, run through the host's scenes
public class MenuTests
{
	/// <summary>
	/// a new host process per test, so static fields and prefs changed by one test do not reach the
	/// next
	/// </summary>
	public MenuTests() { HostRun.NewProcess(); }

	// the host's arguments, where "key*N" stands for N steps of that key (held N frames with --gap 0)
	static string Run(params string[] args)
	{
		var list = new List<string>();
		foreach (string a in args) {
			// only a '*' past the first character splits an argument, so "right*45" becomes 45
			// copies of "right", while an argument without one, or one starting with '*', goes
			// through unchanged; a non-numeric count makes int.Parse throw
			int star = a.IndexOf('*');
			list.AddRange(star > 0 ? Enumerable.Repeat(a.Substring(0, star), int.Parse(a.Substring(star + 1))) : new[] { a });
		}
		return HostRun.Run(list.ToArray());
	}

	/// <summary>
	/// transform.Find also reaches inactive children, which GameObject.Find skips, so this is how
	/// locked orbs such as Frost are reached
	/// </summary>
	static GameObject Child(string parent, string name)
	{
		return GameObject.Find(parent).transform.Find(name).gameObject;
	}

	static Color ColorOf(string name) { return GameObject.Find(name).renderer.material.color; }


	[Fact]
	public void IntroLoadsTheDatabasesFadesItsTextAndGoesToTheTitle()
	{
		typeof(PosRotDatabase).GetField("dict", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		FieldInfo profiles = typeof(ColorProfileManager).GetField("_profiles", BindingFlags.NonPublic | BindingFlags.Static);
		profiles.SetValue(null, null);
		string output = Run("Intro");
		// the first run stops while the intro is still showing, before it has moved on to the
		// title
		Assert.DoesNotContain("scene: TitleScene", output);
		Assert.NotNull(typeof(PosRotDatabase).GetField("dict", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		Assert.NotNull(profiles.GetValue(null));
		// a red channel strictly between 0.1 and 0.9 means the text is caught part-way through its
		// fade
		Assert.InRange(ColorOf("Text").r, 0.1f, 0.9f);
		// 160 more frames of the same scene are enough for the intro to hand over to TitleScene
		HostRun.Frames(160);
		Assert.Equal("TitleScene", Application.loadedLevelName);
	}

	[Fact]
	public void TitleMenuEntriesLeadToTheirScenes()
	{
		Run("TitleScene");
		// without "hassavegame" the title shows no continue entry, and new game starts out
		// highlighted in white
		Assert.Null(GameObject.Find("continue"));
		Assert.Equal(Color.white, ColorOf("new game"));
		Assert.Contains("scene: Universe", Run("TitleScene", "Action"));
		// with a save the first entry is continue, and it leads to the Universe as well
		Assert.Contains("scene: Universe", Run("--pref", "hassavegame=1", "TitleScene", "Action"));
		// with a save, one step down lands on new game, which asks for confirmation before wiping
		// anything
		Assert.Contains("scene: TitleScene_NewGameConfirm", Run("--pref", "hassavegame=1", "TitleScene", "down", "Action"));
		// without a save the continue entry is skipped, so two steps down from new game reach
		// credits
		Assert.Contains("scene: Credit", Run("TitleScene", "down", "down", "Action"));
		Run("TitleScene", "down", "Action");
		Assert.Null(GameObject.Find("TitleMenu"));
		Assert.NotNull(GameObject.Find("TitleOptionsMenu"));
		// going up from the first entry wraps round to quit; 150 frames later the fade plane is
		// opaque and the menu text has faded out
		string output = Run("TitleScene", "up", "Action", "wait=150");
		Assert.Equal(1f, ColorOf("FadePlane").a);
		Assert.Equal(0f, ColorOf("new game").a);
		// the last log line before the object dump has to be the quit, so quitting is the final
		// thing the run does
		Assert.EndsWith("quit", output.Substring(0, output.IndexOf("== objects")).Trim());
		Assert.Contains("quit", Run("TitleScene", "Escape", "wait=150"));
	}

	[Fact]
	public void OptionsChangeTheVolumesAndTheSpeed()
	{
		// from musicvol 8, three steps right end at 9, so the value stops at 9; six steps left
		// from the starting sfx volume end at 0; one step right on speed picks "slowed"; the final
		// down and Action leave through back
		Run("--pref", "musicvol=8", "TitleScene", "down", "Action", "right", "right", "right", "down",
			"left", "left", "left", "left", "left", "left", "down", "right", "down", "Action");
		Assert.NotNull(GameObject.Find("TitleMenu"));
		GameObject[] labels = ((TitleMenu)UnityEngine.Object.FindObjectOfType(typeof(TitleMenu))).optionsobject.options;
		Assert.Equal("music vol: 9", labels[0].GetComponent<TextMesh>().text);
		Assert.Equal("sfx vol: 0", labels[1].GetComponent<TextMesh>().text);
		Assert.Equal("movement speed: slowed", labels[2].GetComponent<TextMesh>().text);
		Assert.Equal(9, PlayerPrefs.GetInt("musicvol"));
		Assert.Equal(0, PlayerPrefs.GetInt("sfxvol"));
		Assert.Equal(0, PlayerPrefs.GetInt("movementspeed"));
		// music volume 9 gives the track its full volume of 1, and sfx volume 0 gives a zero
		// modifier
		Assert.Equal(1f, GameObject.Find("RandomTrack").GetComponent<AudioSource>().volume);
		Assert.Equal(0f, SoundEffectManager.manager.volumemodifier);
		// the "slowed" speed is stored as movementspeed 0 and shows up as a flip time of 0.6
		Assert.Equal(0.6f, Player.fliptime);
		// Escape inside the options leaves them the same way back does
		Run("TitleScene", "down", "Action", "Escape");
		Assert.NotNull(GameObject.Find("TitleMenu"));
		Assert.Null(GameObject.Find("TitleOptionsMenu"));
	}

	[Fact]
	public void ConfirmingANewGameResetsTheSave()
	{
		// confirming (yes is the default) clears hassavegame and sets level progress back to 0
		// before going to the Universe
		string output = Run("--pref", "hassavegame=1", "--pref", "iscompleted:level0=1", "TitleScene_NewGameConfirm", "Action");
		Assert.Contains("scene: Universe", output);
		Assert.False(PlayerPrefs.HasKey("hassavegame"));
		Assert.Equal(0, PlayerPrefs.GetInt("iscompleted:level0"));
		// one step down picks no, which returns to the title and keeps the save
		output = Run("--pref", "hassavegame=1", "TitleScene_NewGameConfirm", "down", "Action");
		Assert.Contains("scene: TitleScene", output);
		Assert.True(PlayerPrefs.HasKey("hassavegame"));
	}

	[Fact]
	public void TheDemoTitleUnlocksEverythingAndTheEndingOrbLeadsToTheEnding()
	{
		// "R" on the demo title wipes the save
		Run("--pref", "hassavegame=1", "TitleScene_Demo", "R");
		Assert.False(PlayerPrefs.HasKey("hassavegame"));
		// with --gap 0 each listed key is held for a frame, so right*45 and down*45 steer the view
		// for 45 frames each until the ending orb is in sight; "U" unlocks everything, which
		// completes Frost
		string output = Run("--gap", "0", "TitleScene_Demo", "wait=30", "U", "Action", "wait=60", "right*45", "down*45", "wait=60");
		Assert.Contains("scene: Universe", output);
		Assert.Equal(1, PlayerPrefs.GetInt("iscompleted:Frost"));
		Assert.Equal("Ending", GameObject.Find("TitleText").GetComponent<TextMesh>().text);
		// pressing Action on the ending orb opens Ending2_Demo within two frames
		Program.Press("Action");
		HostRun.Frames(2);
		Assert.Equal("Ending2_Demo", Application.loadedLevelName);
	}

	[Fact]
	public void TheUniverseShowsTheWorldsAndZoomsIntoTheOneInSight()
	{
		Run("Universe");
		// the globe takes the "globe" colour of its world's profile, and a world that has not been
		// played is marked incomplete
		Assert.Equal(ColorProfileManager.profiles["Larva"].globe, ColorOf("Larva"));
		Assert.Equal("incomplete", GameObject.Find("Larva").GetComponent<MetaData>().str);
		GameObject frost = Child("Vertices", "Frost");
		// Frost starts out locked and inactive, and only one edge exists while one of the two
		// worlds is reachable
		Assert.False(frost.active);
		Assert.Equal("locked", frost.GetComponent<MetaData>().str);
		Assert.Equal(1, GameObject.Find("Edges").transform.childCount);

		// steering left then down brings Larva in sight, which plays overblip and puts its name in
		// the title text
		string output = Run("--gap", "0", "Universe", "wait=30", "left*70", "down*10", "wait=60");
		Assert.Contains("sound: overblip", output);
		Assert.Equal("Larva", GameObject.Find("TitleText").GetComponent<TextMesh>().text);
		Program.Press("Action");
		// after Action the zoom takes up to 80 frames before the level select loads, and it
		// records Larva both as the zoom target and as played
		HostRun.Frames(80);
		Assert.Equal("Universe_LevelSelect", Application.loadedLevelName);
		Assert.Equal("Larva", UniverseSelector.zoomtarget);
		Assert.Equal(1, PlayerPrefs.GetInt("isplayed:Larva"));
	}

	[Fact]
	public void BackFromAWorldTheCameraZoomsOutOfItOrIntoTheEnding()
	{
		// setting zoomtarget before loading the Universe makes the scene start zoomed out of that
		// world: the camera sits within 15 degrees of Larva as seen from the origin, and the orb's
		// tag is reset to Untagged
		UniverseSelector.zoomtarget = "Larva";
		Run("Universe");
		Assert.False(OrbManager.ZoomingOut);
		GameObject larva = GameObject.Find("Larva");
		Assert.Equal("Untagged", larva.tag);
		Assert.True(Vector3.Angle(Camera.main.transform.position, larva.transform.position) < 15);

		UniverseSelector.zoomtarget = "Frost";
		// coming back from the last world with finishedgame set goes straight to the ending and
		// clears the flag, so the ending plays only once
		OrbManager.finishedgame = true;
		Assert.Contains("scene: Ending2_Demo", Run("Universe"));
		Assert.False(OrbManager.finishedgame);
	}

	[Fact]
	public void TheLevelSelectLocksAndPlaysLevels()
	{
		Run("Universe_LevelSelect");
		Assert.Equal("Larva", GameObject.Find("TitleText").GetComponent<TextMesh>().text);
		// level0 is open but incomplete; level1 stays locked and inactive until level0 is
		// completed
		Assert.Equal("incomplete", GameObject.Find("level0").GetComponent<MetaData>().str);
		Assert.Equal("locked", Child("Vertices", "level1").GetComponent<MetaData>().str);
		Assert.False(Child("Vertices", "level1").active);
		Assert.Contains("scene: Universe", Run("Universe_LevelSelect", "Escape"));

		// left then up puts level0 in sight; after Action and 300 frames MainScene has loaded it,
		// through both the targetlevel pref and LevelLoader.levelname
		string output = Run("--gap", "0", "Universe_LevelSelect", "wait=30", "left*50", "up*20", "wait=60", "Action", "wait=300");
		Assert.Contains("scene: MainScene", output);
		Assert.Equal("level0", PlayerPrefs.GetString("targetlevel"));
		Assert.Equal(1, PlayerPrefs.GetInt("isplayed:level0"));
		Assert.Equal("level0", LevelLoader.levelname);

		// with finishedworld set, the level select does not wait for Escape: it plays confirm and
		// goes back to the Universe by itself
		OrbManager.finishedworld = true;
		output = Run("Universe_LevelSelect");
		Assert.Null(GameObject.Find("EscToReturn"));
		Assert.Contains("sound: confirm", output);
		Assert.Equal("Universe", Application.loadedLevelName);
	}

	[Fact]
	public void CreditsAndEndingLeadBackToTheTitle()
	{
		Assert.Contains("scene: TitleScene", Run("Credit", "Escape"));
		// 100 frames in, ThanksText is gone and Constellation1 holds three children; 250 more
		// frames end on the title
		Run("Ending2_Demo", "wait=100");
		Assert.Null(GameObject.Find("ThanksText"));
		Assert.Equal(3, GameObject.Find("Constellation1").transform.childCount);
		HostRun.Frames(250);
		Assert.Equal("TitleScene", Application.loadedLevelName);
		// Action at frame 60 does not skip the ending, but Escape at frame 100 does
		string output = Run("--gap", "0", "Ending2_Demo", "wait=60", "Action", "wait=40");
		Assert.DoesNotContain("scene: TitleScene", output);
		Assert.Contains("scene: TitleScene", Run("--gap", "0", "Ending2_Demo", "wait=100", "Escape"));
	}

	[Fact]
	public void SoundAndMusicFollowTheirVolumes()
	{
		// moving through a menu plays syncsmall at the default modifier of 3, and sfxvol 0
		// silences every sound line
		Assert.Contains("sound: syncsmall", Run("TitleScene", "down"));
		Assert.Equal(3f, SoundEffectManager.manager.volumemodifier);
		Assert.DoesNotContain("sound:", Run("--pref", "sfxvol=0", "TitleScene", "down"));
		Assert.Contains("music: larva", Run("--pref", "targetlevel=level0", "MainScene"));
		// with musicvol 0 no music line is logged and the random track plays at volume 0
		Assert.DoesNotContain("music:", Run("--pref", "targetlevel=level0", "--pref", "musicvol=0", "MainScene"));
		Assert.Equal(0f, GameObject.Find("RandomTrack").GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void AWholeRoundKeepsItsProgressAcrossRuns()
	{
		// a temporary prefs file stands in for saved data between the two runs and is deleted in
		// the finally block whatever the outcome
		string prefs = Path.GetTempFileName();
		try {
			// the first run starts a new game, zooms into Larva, plays level0 and rolls up four
			// times to its exit, which returns it to the level select with level1 open
			string output = Run("--prefs", prefs, "--gap", "0", "Intro", "wait=330", "Action", "wait=60", "right*10", "up*15", "wait=60",
				"Action", "wait=120", "right*25", "down*30", "wait=60", "Action", "wait=300", "up", "wait=30", "up", "wait=30", "up", "wait=30", "up", "wait=400");
			Assert.Contains("scene: MainScene", output);
			Assert.Equal("Universe_LevelSelect", Application.loadedLevelName);
			Assert.Equal("incomplete", GameObject.Find("level1").GetComponent<MetaData>().str);
			// the prefs file stores one entry per line as name, type and value separated by tabs
			Assert.Contains("iscompleted:level0\tint\t1", File.ReadAllText(prefs));

			HostRun.NewProcess();
			// the second run, with the same prefs, uses Action on continue, and steering left and
			// up now reaches level1 instead
			Run("--prefs", prefs, "--gap", "0", "Intro", "wait=330", "Action", "wait=60", "right*10", "up*15", "wait=60",
				"Action", "wait=120", "left*50", "up*20", "wait=60", "Action", "wait=300");
			Assert.Equal("MainScene", Application.loadedLevelName);
			Assert.Equal("level1", LevelLoader.levelname);
		} finally {
			File.Delete(prefs);
		}
	}

	[Fact]
	public void WorldsAndLevelsLockUntilWhatLeadsToThemIsCompleted()
	{
		Run("Universe_LevelSelect");
		LevelAccessManager lam = LevelAccessManager.Get();
		// at the start only Larva and its first level are open, and no world is complete
		Assert.True(lam.IsLocked("Frost") && lam.IsLocked("level1"));
		Assert.False(lam.IsLocked("Larva") || lam.IsLocked("level0") || lam.IsCompleted("Larva"));
		PlayerPrefs.SetInt("iscompleted:level0", 1);
		// completing level0 opens level1, but Frost stays locked until every level of Larva is
		// complete
		Assert.False(lam.IsLocked("level1"));
		Assert.True(lam.IsLocked("Frost"));
		PlayerPrefs.SetInt("iscompleted:level1", 1);
		Assert.True(lam.IsCompleted("Larva"));
		Assert.False(lam.IsLocked("Frost"));
		// level1 still reads as open with level0 reset to 0, yet Larva stops counting as complete
		PlayerPrefs.SetInt("iscompleted:level0", 0);
		Assert.False(lam.IsLocked("level1"));
		Assert.False(lam.IsCompleted("Larva"));
	}

	[Fact]
	public void SetCompletedMarksTheLevelTheWorldAndTheFirstEnd()
	{
		HostRun.Fresh();
		LevelAccessManager lam = LevelAccessManager.Get();
		// each level of each world is completed in universe order, checking the world and game
		// flags after each one
		foreach (string world in lam.Universe.nodes) {
			List<string> levels = lam.Worlds[world].nodes;
			foreach (string level in levels) {
				// a hub node is played through its token
				string[] split = level.Split('~');
				// a hub level named "X~token" is completed with an empty targetlevel and the part
				// after '~' as targetlevel_token, e.g. "EditorScene~mine" gives token "mine"
				PlayerPrefs.SetString("targetlevel", split.Length > 1 ? "" : level);
				PlayerPrefs.SetString("targetlevel_token", split.Length > 1 ? split[1] : "");
				OrbManager.SetCompleted();
				Assert.Equal(1, PlayerPrefs.GetInt("iscompleted:" + level));
				// finishedworld must be set only by a world's last level, and finishedgame only by
				// the last level of the last world; finishedworld is cleared after each check so
				// it cannot carry over
				Assert.Equal(level == levels[levels.Count - 1], OrbManager.finishedworld);
				Assert.Equal(level == levels[levels.Count - 1] && world == lam.Universe.nodes[lam.Universe.nodes.Count - 1], OrbManager.finishedgame);
				OrbManager.finishedworld = false;
			}
		}
		// after the full round, the two world completions minus demogameover must come to exactly
		// 1
		Assert.Equal(1, PlayerPrefs.GetInt("iscompleted:Larva") + PlayerPrefs.GetInt("iscompleted:Frost") - PlayerPrefs.GetInt("demogameover"));
		OrbManager.finishedgame = false;
		// completing the final level a second time finishes the world again but does not finish
		// the game again
		PlayerPrefs.SetInt("iscompleted:Frost", 0);
		OrbManager.SetCompleted();
		Assert.True(OrbManager.finishedworld);
		Assert.False(OrbManager.finishedgame);
	}

	[Fact]
	public void TreeFilesLinkNodesByTabAndCommaListWithStarForThePreviousLine()
	{
		HostRun.Fresh();
		// "a" has no links, "b\t*" links b to the node on the line before it (a), the blank line
		// is skipped, leading spaces are trimmed, "\r\n" ends a line like "\n", and "c\ta, b"
		// links c to a and to b
		Resources.Register("T/ok", new TextAsset("a\r\nb\t*\n\n  c\ta, b\n"));
		TreeStructure tree = new TreeStructure("T/ok");
		Assert.Equal(new[] { "a", "b", "c" }, tree.nodes);
		// each edge is a pair of node indexes in file order, e.g. (0, 2) for a-c
		Assert.Equal(new[] { new Pair<int>(0, 1), new Pair<int>(0, 2), new Pair<int>(1, 2) }, tree.edges);
		// three bad lines: a '*' with no line before it, a link to an unknown name, and a line
		// with three tab-separated tokens; each one is logged
		Resources.Register("T/bad", new TextAsset("x\t*\ny\tnone\nz\tx\ty"));
		string log = HostRun.Capture(() => new TreeStructure("T/bad"));
		Assert.Contains("error: error on line", log);
		Assert.Contains("error: level with name \"none\" not found", log);
		Assert.Contains("has too many tokens", log);
		Assert.Contains("error: file \"T/missing\" not found", HostRun.Capture(() => new TreeStructure("T/missing")));
	}

	[Fact]
	public void MenusWrapAndSkipTheMissingContinue()
	{
		// without a save the title has four entries, so four steps down or four steps up come back
		// round to new game
		Run("TitleScene", "down", "down", "down", "down");
		Assert.Equal(Color.white, ColorOf("new game"));
		Run("TitleScene", "up", "up", "up", "up");
		Assert.Equal(Color.white, ColorOf("new game"));
		// with a save, up from continue wraps to quit, and the unselected continue turns gray
		Run("--pref", "hassavegame=1", "TitleScene", "up");
		Assert.Equal(Color.white, ColorOf("quit"));
		Assert.Equal(Color.gray, ColorOf("continue"));
		Run("--pref", "hassavegame=1", "TitleScene", "up", "down");
		Assert.Equal(Color.white, ColorOf("continue"));
		// up from the first options entry wraps to back, and up from yes in the confirm scene
		// wraps to no
		Run("TitleScene", "down", "Action", "up");
		Assert.Equal(Color.white, ColorOf("back"));
		Run("TitleScene_NewGameConfirm", "up");
		Assert.Equal(Color.white, ColorOf("no"));
	}
}
