// The host's EditorScene: MainScene's objects with the in-game editor.
using System;
using UnityEngine;

public static partial class Scenes
{
	static void EditorScene()
	{
		LevelScene(true);
	}
}
