/*
 * Builds fixed paths for a level's source text file and its generated assets, and in the editor
 * decides whether the generated data is stale. Each asset has two path forms. The _ResPath form is
 * relative to Assets/Resources and has no extension, which is the form Resources.Load takes. The
 * _Abs form starts at the project root and ends in .asset. NeedsRegenerating compares the level's
 * text file with its collision asset using IsNewerThan.
 */
using UnityEngine;
using System.IO;

public class CacheManager {
	/// <summary>
	/// Outside the editor this always returns false. In the editor it returns true when the
	/// collision asset is missing or older than the level's text file.
	/// </summary>
	public static bool NeedsRegenerating(string filename)
	{
		if(!Application.isEditor)
			return false;

		string xml = FilePath_XML(filename);
		string collision = FilePath_Collision_Abs(filename);
		
		if(IsNewerThan(xml, collision))
			return true;

		return false;
	}

	/// <summary>
	/// A missing fileb counts as older, so the result is true without reading any times. Equal
	/// write times give false.
	/// </summary>
	public static bool IsNewerThan(string filea, string fileb)
	{
		//b doesn't exist, can't be newer
		if(!File.Exists(fileb))
			return true;

		//get times
		System.DateTime aTime = File.GetLastWriteTime(filea);
		System.DateTime bTime = File.GetLastWriteTime(fileb);
		
		return aTime>bTime;
	}

	public static string FilePath_XML(string levelname)
	{
		return "Assets/Resources/Levels/" + levelname + ".txt";
	}


	public static string FilePath_Collision_ResPath(string levelname)
	{
		return "Generated/Levels/" + levelname + "/collision";
	}

	public static string FilePath_Miniature_ResPath(string levelname)
	{
		return "Generated/Levels/" + levelname + "/miniature";
	}

	public static string FilePath_MeshFolder_ResPath(string levelname)
	{
		return "Generated/Levels/" + levelname;
	}


public static string FilePath_RenderMesh_ResPath(string levelname, int chunk)
	{
		return "Generated/Levels/" + levelname + "/rendermesh_" + chunk + "";
	}

public static string FilePath_StaticObjectMesh_ResPath(string levelname, int chunk)
	{
return "Generated/Levels/" + levelname + "/staticobject_mesh_" + chunk + "";
	}

	public static string FilePath_StaticObjectMaterialsDict_ResPath(string levelname)
	{
		return "Generated/Levels/" + levelname + "/staticobject_mesh_materials";
	}


	public static string FilePath_Collision_Abs(string levelname)
	{
		return "Assets/Resources/Generated/Levels/" + levelname + "/collision.asset";
	}
	
	public static string FilePath_MeshFolder_Abs(string levelname)
	{
		return "Assets/Resources/Generated/Levels/" + levelname;
	}
	
	public static string FilePath_RenderMesh_Abs(string levelname, int chunk)
	{
		return "Assets/Resources/Generated/Levels/" + levelname + "/rendermesh_" + chunk + ".asset";
	}
	
	public static string FilePath_StaticObjectMesh_Abs(string levelname, int chunk)
	{
		return "Assets/Resources/Generated/Levels/" + levelname + "/staticobject_mesh_" + chunk + ".asset";
	}

	public static string FilePath_StaticObjectMaterial_Abs(string levelname, int chunk)
	{
		return "Assets/Resources/Generated/Levels/" + levelname + "/staticobject_material_" + chunk + ".asset";
	}

}
