/*
 * Stores level orbs and serializable edges, each linking orb a to orb b, which OrbManager.IsLocked
 * reads.
 */
using System;
using UnityEngine;


[Serializable]
public class OrbSystemData : MonoBehaviour {
	
	public LevelOrb[] vertices;
	public OrbEdge[] edges;
	
	[Serializable]
	public class OrbEdge
	{
		public LevelOrb a;
		public LevelOrb b;
		
		public OrbEdge()
		{
		}
		
		public OrbEdge (LevelOrb _a, LevelOrb _b)
		{
			a = _a;
			b = _b;
		}
		
	}
	
}
