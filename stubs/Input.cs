// Stand-in for Unity's Input (scripted by the host per frame: a set of pressed names), KeyCode,
// and the immediate-mode GUI calls the game makes (which return the host's scripted answers).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Tab, Escape, C, H, L, M, N, Q, R, S, T, U, Y, CapsLock, RightShift, LeftShift, LeftAlt }

	public static class Input
	{
		internal static HashSet<string> held = new HashSet<string>(), now = new HashSet<string>(), before = new HashSet<string>();
		internal static Dictionary<int, int> grid;
		internal static Dictionary<int, string> text;
		static Vector3 mouse, lastmouse;

		internal static void NextFrame()
		{
			before = now;
			now = new HashSet<string>(held, StringComparer.OrdinalIgnoreCase);
			lastmouse = mouse;
			mouse = EngineHost.MousePosition;
		}

		public static Vector3 mousePosition { get { return EngineHost.MousePosition; } }

		// keys, buttons and axes are down when a pressed name equals them, case-insensitively; "-" before an axis's name gives -1
		public static bool GetKey(string name) { return now.Contains(name); }
		public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
		public static bool GetKeyDown(string name) { return now.Contains(name) && !before.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
		public static bool GetKeyUp(KeyCode key) { return Released(key.ToString()); }
		public static bool GetButtonDown(string name) { return GetKeyDown(name); }

		public static bool GetMouseButton(int button) { return GetKey("mouse" + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown("mouse" + button); }
		public static bool GetMouseButtonUp(int button) { return Released("mouse" + button); }
		static bool Released(string name) { return before.Contains(name) && !now.Contains(name); }

		public static float GetAxis(string axisName)
		{
			switch (axisName) {
			case "Horizontal": return (GetKey("right") ? 1 : 0) - (GetKey("left") ? 1 : 0);
			case "Vertical": return (GetKey("up") ? 1 : 0) - (GetKey("down") ? 1 : 0);
			case "Mouse X": return (mouse.x - lastmouse.x) * 0.1f;
			case "Mouse Y": return (mouse.y - lastmouse.y) * 0.1f;
			default: return (GetKey(axisName) ? 1 : 0) - (GetKey("-" + axisName) ? 1 : 0);
			}
		}
	}

	public static class GUI
	{
		public static Color color = Color.white;
		static int textfields;

		internal static void NewFrame()
		{
			textfields = 0;
			GUILayout.grids = 0;
		}

		public static void Label(Rect position, string text) {}
		public static void DrawTexture(Rect position, Texture image) {}

		// the host's answer for the n-th TextField call of this frame, else the text unchanged
		public static string TextField(Rect position, string text, int maxLength)
		{
			int n = textfields++;
			string answer;
			return Input.text != null && Input.text.TryGetValue(n, out answer) ? answer : text;
		}
	}

	public sealed class GUILayoutOption {}

	public static class GUILayout
	{
		internal static int grids;

		public static void BeginArea(Rect screenRect) {}
		public static void EndArea() {}
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(); }

		// the host's answer for the n-th SelectionGrid call of this frame, else the selection unchanged
		public static int SelectionGrid(int selected, Texture[] images, int xCount, params GUILayoutOption[] options)
		{
			int n = grids++, answer;
			return Input.grid != null && Input.grid.TryGetValue(n, out answer) ? answer : selected;
		}
	}
}
