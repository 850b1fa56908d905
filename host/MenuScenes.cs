// The host's menu and map scenes: the game's start, the title menus, the credits, the universe of
// world orbs, a world's level orbs and the ending.
using System;
using UnityEngine;

public static partial class Scenes
{
	static void Intro()
	{
	}

	static void TitleScene()
	{
	}

	static void TitleScene_NewGameConfirm()
	{
	}

	static void TitleScene_Demo()
	{
	}

	static void Credit()
	{
	}

	static void Universe()
	{
	}

	static void Universe_LevelSelect()
	{
	}

	static void Ending2_Demo()
	{
	}
}
