using System;

// the cell of a volume position; equal to a Triple of the same cell, either way round
[Serializable]
public readonly struct Volume
{
	public readonly Triple location;

	public Volume(Triple _location)
	{
		location = _location;
	}

	public override bool Equals(object obj)
	{
		return location.Equals(obj);
	}

	public override int GetHashCode()
	{
		return location.GetHashCode();
	}

	public override string ToString()
	{
		return location.ToString();
	}
}
