/*
 * Static per-level coordinator for resounders, driven by Tick every frame. Managers register
 * through AddResounderManager, which also copies their resounders into one flat list. On each
 * beat, MoveResounders steps every resounder that is not yet absorbed and absorbs those now on
 * their manager's face. On the following Tick, player pickup and ghost spawning are checked.
 * Ghosts are kept in a list so GoHome and RemoveResounderManager can destroy them. Init must run
 * first, since voxel and the lists are unset before it; OnEntitiesDestroyed resets the lists and
 * timer but keeps voxel.
 */
using System.Collections.Generic;
using Utility;


public static class ResounderCoordinator
{
	static List<ResounderManager> managers=null;
	static List<EntityData> resounders;
	static List<EntityData> ghosts;
	public static bool activateresounders;
	public static bool domove=false;
	public static float time=0;
	static Voxel voxel;
	static List<Face> checkresults;
	public static void GoHome()
	{
		foreach(var ghost in ghosts)
		{
			ghost.entity.Destroy();
		}
		ghosts.Clear();
		foreach(var resounder in resounders)
			((Resounder)resounder.entity.controller).GoHome();
		
	}
	public static void OnEntitiesDestroyed()
	{
		managers=new List<ResounderManager>();
		resounders=new List<EntityData>();
		ghosts=new List<EntityData>();
		time=0;
		domove=false;
	}
	public static void Init(Voxel _voxel) 
	{
		voxel=_voxel;
		managers=new List<ResounderManager>();
		resounders=new List<EntityData>();
		ghosts=new List<EntityData>();
		time=0;
		domove=false;
	}
	/// <summary>
	/// Returns resounders that share their face with no other resounder. With A and B on one face
	/// and C alone, only C is returned.
	/// </summary>
	static List<EntityData> GetSingleResounders()
	{
		var singleresounders=new List<EntityData>();
		for(int i=0;i<resounders.Count;i++)
		{
			var data1=resounders[i];
			bool haspair=false;
			
			for(int j=0;j<resounders.Count;j++)
			{
				if(i==j)
					continue;
				var data2=resounders[j];
				if(data2.position.face.Equals(data1.position.face))
				{
					
					haspair=true;
					break;
				}
			}
			if(haspair==false)
				singleresounders.Add(data1);
		}
		return singleresounders;
	}
	/// <summary>
	/// Only a lone resounder can carry the player, and the first one found on the player's face
	/// wins. Returns false when there is no player or the player is already riding.
	/// </summary>
	public static bool TryPickPlayer()
	{
		var playerdata=voxel.level.GetPlayer();
		if(playerdata==null)
			return false;
		var player=(Player)playerdata.entity.controller;
		if(player.riding)
			return false;
		var singleresounders=GetSingleResounders();
		foreach(var resounderdata in singleresounders)
		{
			var resounder=(Resounder)resounderdata.entity.controller;
			var face1=resounderdata.position.face;
			if(face1.Equals(playerdata.position.face))
			{
				resounder.PickUpPlayer();
				SoundEffectManager.PlayHigh(SoundEffectManager.Sample.syncpickup);
				return true;
			}
		}
		
		return false;
	}
	public static void OnPlayerMove(Face oldface,Face newface)
	{
		
	}
	public static void OnPlayerMoveFinished(Face oldface,Face newface)
	{
		TryPickPlayer();
	}
	/// <summary>
	/// The nested loops with rising indices find every set of four resounders on one face.
	/// Resounders after the fourth on that face join the group too, so the spawn argument holds the
	/// whole group.
	/// </summary>
	static void TrySpawnGhosts()
	{
		bool spawned=false;
		for(int i=0;i<resounders.Count;i++)
		{
			var face=resounders[i].position.face;
			for(int j=i+1;j<resounders.Count;j++)
			{
				var face2=resounders[j].position.face;
				if(!face.Equals(face2))continue;
				for( int k=j+1;k<resounders.Count;k++)
				{	
					var face3=resounders[k].position.face;
					if(!face.Equals(face3))continue;
					for(int l=k+1;l<resounders.Count;l++)
					{
						var face4=resounders[l].position.face;
						if(!face.Equals(face4))continue;
						var resounderdata=new List<EntityData>();
						resounderdata.AddUnique(resounders[i]);
						resounderdata.AddUnique(resounders[j]);
						resounderdata.AddUnique(resounders[k]);
						resounderdata.AddUnique(resounders[l]);
						for(int m=l+1;m<resounders.Count;m++)
						{
							var face5=resounders[m].position.face;
							if(face.Equals(face5))
							{
								resounderdata.AddUnique(resounders[m]);
							}
							
							
						}
						// A face with five or more resounders yields several groups of four, and
						// this check stops a second ghost on a face that already holds a ghost or
						// manager.
						if(voxel.level.HasEntsSittingOnFaceOfTypes(resounders[i].position.face,
							typeof(ResounderManager),typeof(ResounderGhost))==false)
						{
							voxel.entitymanager.SpawnEntity(typeof(ResounderGhost),resounders[i].position,resounderdata);
							spawned=true;
							
						}
						
						{
							// Riding players are released for every group found, whether or not a
							// ghost was spawned.
							var playerdata=voxel.level.GetPlayer();
							if(playerdata!=null)
							{
								var resounderarray=voxel.level.GetEntitiesOn(face);
								foreach(var resounder in resounderarray)
								{
									if(resounder.type==typeof(Resounder))
									{
										((Resounder)resounder.entity.controller).TryReleasePlayer();
									}
								}
							}
						}
					}
				}
			}
		}
		// The goal check runs at most once per call, and only if something was spawned.
		if(spawned)
		{
			var goalverifier=voxel.GetComponent<EditorGoalVerifier>();
			if(goalverifier)
				goalverifier.CheckComplete();
		}
	}
	public static void Tick()
	{
		if(voxel.level.complete||voxel.level.failed)
			return;
		if(resounders.Count==0)
			return;
		// domove is set on the beat frame, so these checks run on the next Tick, one frame after
		// MoveResounders.
		if(domove)
		{
			TryPickPlayer();
			TrySpawnGhosts();
		}
		domove=false;
		time+=UnityEngine.Time.deltaTime;
		// The beat period is 1.25 times Player.fliptime. time is reset to zero rather than
		// reduced, so any overshoot past the threshold is dropped.
		if(time>=Player.fliptime*1.25f)
		{
			time=0;
			domove=true;
			SoundEffectManager.PlayExact(SoundEffectManager.Sample.syncsmall);
			MoveResounders();
			voxel.level.GetEntsOfType(typeof(ResounderManager));
		}
		// Ends true only if every resounder of every manager still exists and is absorbed; a break
		// only stops checking the current manager. While it stays true, the sound plays on every
		// Tick.
		activateresounders=true;
		foreach(var manager in managers)
		{
			foreach(var resounderdata in manager.resounders)
			{
				if(resounderdata.entity==null)
				{
					activateresounders=false;
					break;
				}
				var resounder=(Resounder)resounderdata.entity.controller;
				
				if(resounder.absorbed==false)
				{
					activateresounders=false;
					break;
				}
			}
		}
		if(activateresounders)
		{
			SoundEffectManager.PlayExact(SoundEffectManager.Sample.syncbig);
		}
	}
	
	public static void MoveResounders()
	{
		TryPickPlayer();
		foreach(var resounderdata in resounders)
		{
			var resounder=(Resounder)resounderdata.entity.controller;
			if(resounder.absorbed==false)
			{
				resounder.MoveTile();

				var manager=((Resounder)resounderdata.entity.controller).manager;
				// Absorption is decided after the step, by comparing the resounder's new face with
				// its manager's face.
				if(resounderdata.position.face.Equals(manager.Parent.data.position.face))
				{
					
					resounder.absorbed=true;
					resounderdata.entity.gameObject.layer=10;
				}
			}
		}
	}
	
	public static void AddResounderManager(ResounderManager r)
	{
		managers.Add(r);
		foreach(var resounderdata in r.resounders)
			resounders.Add(resounderdata);
	}
	
	public static void AddGhost(ResounderGhost g)
	{
		ghosts.AddUnique(g.Parent.data);
	}
	/// <summary>
	/// Every ghost is destroyed, not only ghosts of the manager being removed.
	/// </summary>
	public static void RemoveResounderManager(ResounderManager r)
	{
		foreach(var ghost in ghosts)
			ghost.entity.Destroy();
		ghosts.Clear();
		foreach(var resounderdata in r.resounders)
			resounders.Remove(resounderdata);
		managers.Remove(r);
	}
}
