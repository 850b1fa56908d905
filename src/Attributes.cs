/*
 * Declares marker attributes that can only be put on classes, with AttributeUsage's defaults of
 * one use per class and inheritance by subclasses. Most of them carry no data: their meaning comes
 * from being found on a class. LocationAttribute, PaintBucketColorAttribute and LayerAttribute
 * also store one value, which their constructors set and which a read/write property exposes.
 */
using System;
using UnityEngine;

[AttributeUsage (AttributeTargets.Class)]
public class CannotEditAttribute : Attribute
{

	public CannotEditAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class StaticAttribute : Attribute
{

	public StaticAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class DontObstructHandleAttribute : Attribute
{

	public DontObstructHandleAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class ObstructPlayerAttribute : Attribute
{

	public ObstructPlayerAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class ObsoleteAttribute : Attribute
{

	public ObsoleteAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class PushableAttribute : Attribute
{

	public PushableAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class TransparentAttribute : Attribute
{

	public TransparentAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class InsulatesAttribute : Attribute
{

	public InsulatesAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class FreezableAttribute : Attribute
{

	public FreezableAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class LocationAttribute : Attribute
{

	/// <summary>
	/// Holds the array exactly as the constructor received it, with no copy made.
	/// </summary>
	private Position.Location[] _locations;

	/// <summary>
	/// With params, [Location(a, b)] gives a two-element array and a bare [Location] gives an empty
	/// array rather than null.
	/// </summary>
	public LocationAttribute (params Position.Location[] locations)
	{
		_locations = locations;
	}

	public Position.Location[] Locations
	{
		get{return _locations;}
		set{_locations = value;}
	}

}

[AttributeUsage (AttributeTargets.Class)]
public class PaintBucketColorAttribute : Attribute
{
	/// <summary>
	/// Unpainted is the first member, so it is the enum's default value, 0.
	/// </summary>
	public enum PaintColor {
		Unpainted,
		Black,
		White,
		Green
	}

	private PaintColor _color;

	/// <summary>
	/// The color is fixed when the attribute is applied, for example
	/// [PaintBucketColor(PaintBucketColorAttribute.PaintColor.Green)].
	/// </summary>
	public PaintBucketColorAttribute (PaintColor color)
	{
		_color = color;
	}

	public PaintColor Color
	{
		get{return _color;}
		set{_color = value;}
	}

}


[AttributeUsage (AttributeTargets.Class)]
public class LayerAttribute : Attribute
{

	/// <summary>
	/// Exactly one layer per class, because the constructor requires it and the attribute cannot be
	/// repeated.
	/// </summary>
	private Position.Layer _layer;

	public LayerAttribute (Position.Layer layer)
	{
		_layer = layer;
	}

	public Position.Layer Layer
	{
		get{return _layer;}
		set{_layer = value;}
	}

}

[AttributeUsage (AttributeTargets.Class)]
public class CanFloatAttribute : Attribute
{

	public CanFloatAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class CanPushThroughAttribute : Attribute
{

	public CanPushThroughAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class OccupiesWholeFaceAttribute : Attribute
{

	public OccupiesWholeFaceAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class OccupiesWholeVolumeAttribute : Attribute
{

	public OccupiesWholeVolumeAttribute ()
	{

	}

}

[AttributeUsage (AttributeTargets.Class)]
public class UpdateOnModifyVoxelsAttribute : Attribute
{

	public UpdateOnModifyVoxelsAttribute ()
	{
	}

}

[AttributeUsage (AttributeTargets.Class)]
public class UnplantableAttribute : Attribute
{

    public UnplantableAttribute()
	{
	}

}
