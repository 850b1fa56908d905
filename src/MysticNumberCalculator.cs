/*
 * Debug analysis of a voxel level's faces, run when backslash is pressed. GenerateRelations
 * collects the corners each face touches and builds a 0/1 corner-by-face matrix. It row-reduces
 * that matrix and turns each row into a label that gives its pivot face in terms of the other
 * faces. OnGUI draws those labels at the face centres, and OnDrawGizmos draws lines between faces
 * whose label signatures match or contain one another. GenerateVertexRelations logs a group-theory
 * script: a free group on edge endpoints, a commutator relation per edge, a map of every generator
 * to one generator and that map's kernel. OnVolumeModified drops all cached results.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Utility;

public class MysticNumberCalculator : MonoBehaviour {

	public Voxel voxel;
	/// <summary>
	/// Pairs of face centres whose signatures are equal (yellow); the second list holds pairs where
	/// one signature contains the other (red). Both stay null until the first key press.
	/// </summary>
	private List<Pair<Vector3>> debuglines;
	private List<Pair<Vector3>> debuglines2;
	/// <summary>
	/// Indexed in step with voxel.level.GetFaces(), so it is cleared whenever the volume changes
	/// rather than drawn against a different face list.
	/// </summary>
	private string[] facedata;
	private Camera cam;
	public void OnVolumeModified()
	{
		facedata=null;
		debuglines=null;
		debuglines2=null;
	}
	void OnGUI()
	{
		if(facedata!=null)
		{
			List<Face> faces=voxel.level.GetFaces();
			for(int i=0;i<facedata.Length;i++)
			{
				Vector3 pos=cam.WorldToScreenPoint(faces[i].Center(VoxelRenderer.edgesize));
				Vector3 normal=faces[i].Normal();
				// Cyan when the face normal points toward the camera (its dot product with the
				// view direction is negative), magenta when it points away.
				GUI.color=Vector3.Dot(normal,cam.transform.forward)<0?Color.cyan:Color.magenta;
				// Screen y is flipped because WorldToScreenPoint measures from the bottom of the
				// screen while GUI rectangles measure from the top.
				GUI.Label(new Rect(pos.x,Screen.height-pos.y,200,20),facedata[i]);
			}
			GUI.color=Color.white;
		}
	}

	void OnDrawGizmos()
	{
		// Only debuglines is tested, because both lists are always set together and cleared
		// together.
		if(debuglines!=null)
		{
			Gizmos.color=Color.red;
			foreach(var line in debuglines2)
				Gizmos.DrawLine(line.x,line.y);
			Gizmos.color=Color.yellow;
			foreach(var line in debuglines)
				Gizmos.DrawLine(line.x,line.y);
			Gizmos.color=Color.white;
		}
	}

	void Start () 
	{
		cam=Camera.mainCamera;
	}
	
	void Update () 
	{
		if(Input.GetKeyDown("\\"))
		{
			
			GenerateRelations();
			GenerateVertexRelations();
		}
	}
	/// <summary>
	/// Builds a corner key from the indices of each edge's first parent face, without duplicates
	/// and in the order the edges come, serialized with ToStringRep so identical corners can be
	/// removed by string comparison.
	/// </summary>
	string EdgeListToCornerDescr(List<Edge> edges)
	{
		var faceindices=new List<int>();
		foreach(var edge in edges)
		{
			var faceindex=voxel.level.GetFaceIndex(edge.parents.x);

			faceindices.AddUnique(faceindex);
			
		}
		return faceindices.ToStringRep();
	}
	static string TripleVarName(Triple t)
	{
		return "x"+t.x+"y"+t.y+"z"+t.z;	
	}
	void GenerateRelations()
	{
		var faces=voxel.level.GetFaces();
		var cornersinround=new List<List<Edge>>();
		foreach(var face in faces)
		{
			// The four sign combinations of the two tangent directions pick out the face's four
			// corners.
			var pair=face.TangentDirections();
			cornersinround.Add(voxel.level.GetEdgesAroundCorner(face,pair.x,pair.y));
			cornersinround.Add(voxel.level.GetEdgesAroundCorner(face,pair.x,pair.y.Invert()));
			cornersinround.Add(voxel.level.GetEdgesAroundCorner(face,pair.x.Invert(),pair.y));
			cornersinround.Add(voxel.level.GetEdgesAroundCorner(face,pair.x.Invert(),pair.y.Invert()));
		}
		var uniquecorners=new List<string>();
		foreach(var edgelist in cornersinround)
			uniquecorners.AddUnique(EdgeListToCornerDescr(edgelist));
		var facesforcorners=new List<List<int>>();
		foreach(var str in uniquecorners)
			facesforcorners.Add(MyExtensions.FromStringRep(str));

		// Rows are unique corners and columns are faces: a corner touching faces 0, 3 and 5 gives
		// a row with 1 in columns 0, 3 and 5.
		var matrix=new int[facesforcorners.Count,faces.Count];
		for(int i=0;i<facesforcorners.Count;i++)
		{
			for(int j=0;j<facesforcorners[i].Count;j++)
			{
				matrix[i,facesforcorners[i][j]]=1;
			}

		}
		Debug.Log(MyExtensions.print_matrix(matrix));
		var rref=matrix.reduced_row_echelon();
		Debug.Log(MyExtensions.print_matrix(rref));
		Debug.Log("dim  : "+(rref.columns_with_more_than_one_nonzero()));
		Debug.Log("edges : "+voxel.level.GetEdges().Count);
		Debug.Log("faces : "+faces.Count);
		facedata=new string[voxel.level.GetFaces().Count];
		for(int i=0;i<facedata.Length;i++)
			facedata[i]="x"+i;
		// In each reduced row the first nonzero column is the pivot, and every later nonzero entry
		// is negated. Row [1,0,1,-1] labels face 0 with " - x2 + x3". Faces that are never a pivot
		// keep their default "x" plus index.
		for(int i=0;i<rref.GetLength(0);i++)
		{
			int firstindex=-1;
			var str=string.Empty;
			for(int j=0;j<rref.GetLength(1);j++)
			{
				int val=rref[i,j];
				if(val!=0)
				{
					if(firstindex==-1)
					{
						firstindex=j;
					}
					else
					{
						val=-val;
						// A positive first term gets no leading sign.
						if(str.Length==0)
						{
							if(val<0)
								str+=" - ";
						}
						else str+=val<0?" - ":" + ";
						if(Math.Abs(val)>1)
							str+=Math.Abs(val)+"*";
						str+="x"+j;
					}
				}
			}
			if(firstindex>=0)
				facedata[firstindex]=str;
		}
		// Signature: the label is split on x, plus, minus and space, the pieces are sorted as
		// strings, joined with commas and wrapped in commas. " - x2 + x3" becomes ",2,3,". The
		// outer commas make ",2," unable to match inside ",12,".
		var strs=new string[facedata.Length];
		for(int i=0;i<facedata.Length;i++)
		{
			var face=facedata[i];
			var nums=new List<string>(face.Split(new char[]{'x','+',' ','-'},StringSplitOptions.RemoveEmptyEntries));
			nums.Sort();
			nums.intersperse(",");
			face=MyExtensions.concat(nums.ToArray());
			strs[i]=","+face+",";

		}
		debuglines=new List<Pair<Vector3>>();
		debuglines2=new List<Pair<Vector3>>();
		
		for(int i=0;i<facedata.Length;i++)
		{
			for(int j=0;j<facedata.Length;j++)
			{
				if(j==i)
					continue;
				// Equal signatures with j greater than i give one yellow line per pair. Any pair
				// where one signature contains the other, checked in both orders, gives a red
				// line.
				if(j>i&&strs[i]==strs[j])
				{
					var v0=faces[i].Center(VoxelRenderer.edgesize);
					var v1=faces[j].Center(VoxelRenderer.edgesize);
					debuglines.Add(new Pair<Vector3>(v0,v1));
				}
				else if(strs[i].IndexOf(strs[j])>=0||strs[j].IndexOf(strs[i])>=0)
				{
					var v0=faces[i].Center(VoxelRenderer.edgesize);
					var v1=faces[j].Center(VoxelRenderer.edgesize);
					debuglines2.Add(new Pair<Vector3>(v0,v1));
				}
			}
		}
		

	}
	/// <summary>
	/// Each edge's two endpoints become generator names from TripleVarName, numbered from 1 in
	/// first-seen order to match the f.1, f.2 indexing. Each edge adds the commutator of its two
	/// endpoints as a relation.
	/// </summary>
	public void GenerateVertexRelations()
	{
		var uniquegennames=new List<string>();
		var genstring="";
		var edges=voxel.level.GetEdges();
		var relationstr="";
		for(int i=0;i<edges.Count;i++)
		{
			var edge=edges[i];
			var pair=edge.EndPointTriples_Doubled();
			var name1=TripleVarName(pair.x);
			var name2=TripleVarName(pair.y);
			uniquegennames.AddUnique(name1);
			uniquegennames.AddUnique(name2);
			var id1=uniquegennames.IndexOf(name1)+1;
			var id2=uniquegennames.IndexOf(name2)+1;
			var relation="f."+id1+"^-1 * f."+id2+"^-1 * f."+id1+"*f."+id2;
			if(relationstr.Length>0)
				relationstr+=", ";
			relationstr+=relation;
		}
		
		foreach(var name in uniquegennames)
		{
			if(genstring.Length>0)
				genstring+=",";
			genstring+="\""+name+"\"";
		}
		// Only the quoted names change, so x2y0z-4 becomes x2y0zm4. The relations refer to
		// generators by number and are unaffected.
		genstring=genstring.Replace("-","m");
		
		var str0="";
		// Builds one image per generator, all the single generator z.1, so the homomorphism sends
		// every generator to the same element.
		for(int i=0;i<uniquegennames.Count;i++)
		{
			if(i>0)
				str0+=",";
			str0+="z.1";
		}
		var res="f := FreeGroup("+genstring+");;\n";
		res+="g := f / [ "+relationstr+"];;\n";
		res+="AssignGeneratorVariables(g);;\n;";
		res+="z := FreeGroup(1);;\n";
		res+="gens_g := GeneratorsOfGroup(g);;\n";
		res+="hom:=GroupHomomorphismByImages(g,z,gens_g,["+str0+"]);;\n";
		res+="ker:=Kernel(hom);;\n";
		res+="\n\n\n\n";
		Debug.Log(res);
	}
	
}
