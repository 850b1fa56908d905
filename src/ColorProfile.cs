/*
 * Builds a per-world colour scheme. GenerateColorProfile resolves a level to its associated world,
 * then uses reflection to fill every public Color field from ColorProfileManager's arguments for
 * that world and field name. Each hue comes from the world's position in the universe node list,
 * so different worlds land on different hues. Saturation, brightness and the hue offsets come from
 * those arguments. The public HSV and YUV converters are separate helpers that this generation
 * path does not call.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Linq;
using Utility;


[Serializable]
public class ColorProfile
{
    #region attributes

    public class PriorityAttribute : Attribute
    {

        public int priority;

        public PriorityAttribute(int _priority)
        {
            priority = _priority;
        }
    }

    /// <summary>
    /// A marker attribute with no data, placed on the ball, wall and whale colours.
    /// </summary>
    public class ReloadRequiredAttribute : Attribute
    {
        public ReloadRequiredAttribute() { }
    }

    #endregion


    [Priority(1)]
    public Color level;

    [Priority(2), ReloadRequired()]
    public Color ball;

    [Priority(3)]
    public Color ballslot;

    [Priority(4), ReloadRequired()]
    public Color wall_color;

    [Priority(5), ReloadRequired()]
    public Color wall_color_glass;

    [Priority(6), ReloadRequired()]
    public Color whale;

    [Priority(10)]
    public Color skybox_tint;

    [Priority(11)]
    public Color skybox_frozentint;

    [Priority(12)]
    public Color fog;


    [Priority(13)]
    public Color worldskyboxcolor;

    [Priority(14)]
    public Color ambientlight;

    [Priority(15)]
    public Color globe;

	public static ColorProfile GenerateColorProfile(string level_name)
	{
		ColorProfile c = new ColorProfile();

		LevelAccessManager lm = LevelAccessManager.Get();
		level_name = lm.GetAssociatedWorld(level_name);

		// For an unknown world the profile comes back with every colour at the default all-zero
		// value.
		if (!lm.WorldExists(level_name))
			return c;


		// calculate and set all color fields based on GetColorArgs from ColorProfileManager
		FieldInfo[] myFieldInfo = c.GetType().GetFields();

		// filter to only get fields which return colors
		myFieldInfo = myFieldInfo.Where(field => field.FieldType == typeof(Color)).ToArray();

		// GetFields returns only public fields and the filter keeps Color ones, so a new public
		// Color field is filled automatically but then needs an entry in colorargs for each world.
		foreach (FieldInfo field in myFieldInfo) {
			ColorProfileManager.GetColorArgs args = ColorProfileManager.colorargs[level_name][field.Name];
			Color color = GetColor(level_name, args);

			field.SetValue(c, color);
		}


		return c;
	}
	
	private static Color GetColor(string level_name, double saturation, double brightness, double hueoffset, double globalhueoffset) {
		LevelAccessManager m = LevelAccessManager.Get();
		
		for (int i = 0; i < m.Universe.nodes.Count; ++i) {
			// With 4 nodes, a world at index 1 and both offsets 0, the hue is (1 + 0) / 5 = 0.2.
			if (m.Universe.nodes[i] == level_name) {

				// alternatively, can use YUV which is a 3D color cube, and sample it using a spiral on a plane

				float hue = (float)((i + hueoffset) / (m.Universe.nodes.Count + 1) + globalhueoffset);

				return ColorProfileManager.Approx(HSLColor.From(hue, saturation, brightness));
			}
		}
		// A name not in the node list logs an error and yields an approximated magenta instead of
		// failing.
		Debug.LogError("color not found for " + level_name);
		return Color.magenta.Approx();
	}

	
	public static Color ColorFromHSV(double hue, double saturation, double val) {
		// Hue runs 0..1, hue * 6 picks one of six sectors and f is the position inside it.
		// Example: hue 0.25, saturation 1, value 1 gives hi = 1, f = 0.5, q = 0.5, v = 1, p = 0,
		// so the result is (0.5, 1, 0). Hue 1 wraps to sector 0.
		int hi = Convert.ToInt32(Math.Floor(hue * 360 / 60)) % 6;
		double f = hue * 360 / 60 - Math.Floor(hue * 360 / 60);

		float v = (float)val;
		float p = (float)(val * (1 - saturation));
		float q = (float)(val * (1 - f * saturation));
		float t = (float)(val * (1 - (1 - f) * saturation));
 
		if (hi == 0)
			return new Color(v, t, p);
		 else if (hi == 1)
			return new Color(q, v, p);
		else if (hi == 2)
			return new Color(p, v, t);
		else if (hi == 3)
			return new Color(p, q, v);
		else if (hi == 4)
			return new Color(t, p, v);
		else
			return new Color(v, p, q);
	}



	/// <summary>
	/// Converts YUV space to RBG space. RGB is in range 0-1, Y is in range 0-1, U is 0-1 where -0.436 <> 0.436, and V is 0-1 where -0.615 <> 0.615.
	/// </summary>
	/// <returns>The RGB color.</returns>
	/// <param name="y">Luminence</param>
	/// <param name="u">Chrominance (blue-ish to yellow-ish).</param>
	/// <param name="v">Chrominance (red-ish to cyan-ish).</param>
	public static Color YUVtoRGB(double y, double u, double v) {
		double Umax = 0.436d;
		double Vmax = 0.615d;

		// Maps the 0..1 inputs to signed ranges: 0 gives -Umax, 0.5 gives 0 and 1 gives +Umax, and
		// v is handled the same way with Vmax.
		u = (u * 2d * Umax) - Umax;
		v = (v * 2d * Vmax) - Vmax;

		double r = y + 1.1398373983739838d * v;
		double g = y - 0.39465170435897035d * u - 0.5805986066674976d * v;
		double b = y + 2.032110091743119d * u;

		return new Color((float)r, (float)g, (float)b);
	}



	private static Color GetColor(string level_name, ColorProfileManager.GetColorArgs args) {
		return GetColor(level_name, args.saturation, args.brightness, args.hueoffset, args.globalhueoffset);
	}

	/// <summary>
	/// Shortcuts with fixed arguments: saturation 0.9 and brightness 0.7, or 0.9 for the lighter
	/// variant, with no hue offsets.
	/// </summary>
	private static Color GetColor(string level_name) {
		return GetColor(level_name, 0.9, 0.7, 0d, 0d);
	}

	private static Color GetLightColor(string level_name) {
		return GetColor(level_name, 0.9, 0.9, 0d, 0d);
	}
}
