/*
 * Builds one array of member names per enum type, indexed by numeric value, so GetString is a
 * plain array read.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class EnumStrings<T>
	{
		static string[] _strings;

		static EnumStrings()
		{
			if (typeof(T).IsEnum)
			{
				_strings = new string[Enum.GetValues(typeof(T)).Length];
				foreach (Enum e in Enum.GetValues(typeof(T)))
				{
					// Values must run from 0 to n-1 without gaps; an enum with members 0 and 5
					// makes index 5 out of range for a two-element array.
					_strings[ Convert.ToInt32(e, CultureInfo.InvariantCulture) ] = e.ToString();
				}
			}
			else
			{
				Debug.LogError("Generic type must be an enumeration");
			}
		}

		public static string GetString(int enumValue)
		{
			return _strings[enumValue];
		}
	}
