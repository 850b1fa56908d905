/*
 * Defines entity controllers for level pieces. A ResounderManager spawns four Resounder entities
 * on its face, and a ResounderGhost keeps references to parent entities. Sentry, SmWall, Spawn and
 * Wall do nothing in their callbacks; their behaviour comes from their attributes. Whale is a
 * pushable volume entity that draws arms in six directions from level distance data. Links between
 * entities are saved as comma-separated IDs in data.otherdata, so a controller either receives a
 * constructor object or reads those IDs back when reloaded. Whale queues each push's distances and
 * direction, then plays them back through chained iTween animations timed by animationlength.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Position;
using static Triple;
using Utility;


[Transparent, CannotEdit, OccupiesWholeFace, Layer(Layer.air), Location(Location.face)]
public class Resounder : EntityController
{
    /// <summary>
    /// Height the blippy's hop rises above the shared edge, applied along the edge normal in
    /// SetBlippy.
    /// </summary>
    const float jumpheight = .2f;

	bool _absorbed;
	/// <summary>
	/// The setter recentres blippy and stops its tween before storing the flag, so any change
	/// cancels a hop in progress. blippy must already be assigned when the setter runs.
	/// </summary>
	public bool absorbed { get{ return _absorbed; }
		set {
			blippy.localPosition = Vector3.zero;
			iTween.Stop(blippy.gameObject);
			_absorbed = value;
		} }

	/// <summary>
	/// True while the player is parented to blippy. PickUpPlayer sets it and TryReleasePlayer
	/// clears it.
	/// </summary>
	public bool carrying;

	Direction playerforward, playerright, playerside;

	public ResounderManager manager;
	/// <summary>
	/// Restored by GoHome.
	/// </summary>
	Position homeposition;
	public Direction homeorientation;

	/// <summary>
	/// First child of the parent transform. It carries the hidden player and plays the hop
	/// animation.
	/// </summary>
	Transform blippy;

	/// <summary>
	/// Passed as the OnCreate parameter when ResounderManager spawns a resounder.
	/// </summary>
	public class ResounderConstructor
	{
		public ResounderManager manager;
		public Direction forward;
	}

	/// <summary>
	/// A null param means the entity is being rebuilt from saved data, and otherdata holds the
	/// manager's ID. Otherwise the constructor supplies the manager and the facing, and the
	/// manager's ID is written to otherdata for the next reload.
	/// </summary>
	public override void OnCreate(object param)
	{
		if(param == null)
		{
			// With no saved ID this only logs, leaving manager, home and blippy unassigned.
			if(data.otherdata == string.Empty)
			{
				Debug.LogError("should have been passed constructor");
			}
			else
			{
				int identifier = int.Parse(data.otherdata);
				manager = (ResounderManager) voxel.level.GetEntityWithID(identifier).entity.controller;
				// Writes the field directly because blippy is not assigned yet and the property
				// setter would dereference it.
				_absorbed = data.position.face.Equals(manager.Parent.data.position.face);
				carrying = false;
				// ResounderManager.Tick switches this to layer 9 when resounders are activated.
				parent.gameObject.layer = 10;
				homeposition = manager.Parent.data.position;
				Direction[] ds = manager.Parent.data.position.face.EdgeDirections();
				// The home facing is the manager face's edge direction at this resounder's index.
				// The manager's resounders list must already contain this entity's data; otherwise
				// IndexOf gives -1 and the lookup fails.
				homeorientation = ds[manager.resounders.IndexOf(data)];

				blippy = parent.transform.GetChild(0);
				// Stays hidden until PickUpPlayer shows it.
				blippy.gameObject.active = false;
			}
		}
		else
		{
			ResounderConstructor c = (ResounderConstructor)param;
			
			manager = c.manager;
			_absorbed = data.position.face.Equals(manager.Parent.data.position.face);
			carrying = false;
			parent.gameObject.layer = 10;
			
			data.faceorientation_moveforward = c.forward;
	
			homeposition = data.position;
			homeorientation = c.forward;

			blippy = parent.transform.GetChild(0);
			blippy.gameObject.active = false;

			// This is the ID that the reload path parses back at the int.Parse call.
			data.otherdata = c.manager.Parent.data.GetID().ToString();
		}



		// The base call is needed because this class overrides UpdatePosition with an empty body.
		base.UpdatePosition();
	}

	public void GoHome()
	{
		// Going through the property also recentres blippy and stops its tween.
		absorbed = true;
		data.position = homeposition;
		data.faceorientation_moveforward = homeorientation;
		base.UpdatePosition();
	}

	public override void Tick ()
	{
	}


    public override void UpdateLogic()
    {
    }

    public override void OnDestroy()
    {
    }


	/// <summary>
	/// Does nothing unless a player is carried and the player can move from this resounder's face.
	/// The player is then placed on that face, made visible again and returned from blippy to the
	/// resounder's own parent.
	/// </summary>
	public void TryReleasePlayer()
	{
		if(!carrying)
			return;
		
		EntityData player = level.GetPlayer();
		Player target = (Player) player.entity.controller;
		if(!target.CanMoveFrom(data.position))
			return;
		
		carrying = false;
		target.riding = false;
		player.entity.renderer.enabled = true;
		player.position = data.position;
		player.entity.transform.parent = data.entity.transform.parent;
		// Resets scale and rotation, so the player takes none of blippy's transform with it.
		player.entity.transform.localScale = Vector3.one;
		player.entity.transform.rotation = Quaternion.identity;
		player.entity.controller.UpdatePosition();

		iTween.Stop(blippy.gameObject);
		blippy.gameObject.active=false;

		SoundEffectManager.PlayHigh(SoundEffectManager.Sample.syncpickup);
	}

	public void MoveTile()
	{
		MoveTile(false);
	}

	/// <summary>
	/// Only picks up a player standing on the same face. The player is hidden and parented to
	/// blippy, so it follows the hop.
	/// </summary>
	public void PickUpPlayer()
	{
		EntityData player = level.GetPlayer();
		if(player.position.face.Equals(data.position.face))
		{
			carrying = true;
			
			Player target = (Player) player.entity.controller;
			// A running movingtimer is ended with -1 and the position settled first, so the player
			// is attached from a resting position.
			if(target.movingtimer > 0){
				target.movingtimer = -1;
				target.SettlePosition();
			}
			target.riding = true;
			// Keeps the player's target move direction in step with its current one while it
			// rides.
			target.targetmoveforward = player.faceorientation_moveforward;
			
			player.entity.renderer.enabled = false;
			player.entity.transform.parent = blippy.transform;
			player.entity.transform.localScale = Vector3.one;
			player.entity.transform.rotation = Quaternion.identity;
			player.entity.controller.UpdatePosition();
			
			blippy.gameObject.active=true;
			// Stops any old hop; the next MoveTile starts a new one through SetBlippy.
			iTween.Stop(blippy.gameObject);
		}

	}

	/// <summary>
	/// false moves one face along faceorientation_moveforward, keeping the layer. true only
	/// re-applies the current position; ResounderManager.Tick calls it on activation.
	/// </summary>
	public void MoveTile(bool setting_out)
	{
		if(!setting_out)
		{
			//move position
			Position targetposition = new Position(voxel.level.Move(data.position.face, data.faceorientation_moveforward), data.position.layer);

			if(carrying)
			{
				//if carrying player, move player around as well (and rotate orientation)
				EntityData player = voxel.level.GetPlayer();

				// Parallel transport maps each of the player's directions from the old face's side
				// to the new one, so they stay consistent when the step wraps onto another side.
				// It reads data.position, so it must run before data.position is overwritten.
				player.faceorientation_moveforward = player.faceorientation_moveforward.ParallelTransport(data.position.face.side, targetposition.face.side);
				Player target = (Player) player.entity.controller;
				target.targetmoveforward = player.faceorientation_moveforward;
				player.faceorientation_forward = player.faceorientation_forward.ParallelTransport(data.position.face.side, targetposition.face.side);
				player.faceorientation_right = player.faceorientation_right.ParallelTransport(data.position.face.side, targetposition.face.side);

				player.position = targetposition;
				player.entity.controller.UpdatePosition();
			}
			
			//rotate orientation
			data.faceorientation_moveforward = data.faceorientation_moveforward.ParallelTransport(data.position.face.side, targetposition.face.side);
			data.position = targetposition;
			base.UpdatePosition();

			SetBlippy();

		}
		else
		{
			base.UpdatePosition();
		}
	}

	/// <summary>
	/// Runs only while blippy is visible, that is while carrying. It starts two linear tweens in a
	/// chain: the first goes to the midpoint of the edge toward the face ahead, raised by
	/// jumpheight; the second starts after singletime and goes to that face's centre.
	/// </summary>
	void SetBlippy()
	{
		if(!blippy.gameObject.active)
			return;
		
		blippy.localPosition = Vector3.zero;
		iTween.Stop(blippy.gameObject);
		
		
		Face targetface = voxel.level.Move(data.position.face, data.faceorientation_moveforward);
		Vector3 targetposition = targetface.Center(VoxelRenderer.edgesize);
		Edge targetpath = new Edge(data.position.face, targetface);
		Vector3 midpoint = targetpath.Center(VoxelRenderer.edgesize) + jumpheight * targetpath.Normal();
		
		// Each leg is half of 1.25 flip times. If fliptime were 0.4, each leg would take 0.25 s
		// and the whole hop 0.5 s.
		float singletime = Player.fliptime*1.25f / 2;
		
		iTween.UnimportantMoveTo(blippy.gameObject, iTween.Hash("position", midpoint, "time", singletime, "easetype", iTween.EaseType.linear));
		iTween.UnimportantMoveTo(blippy.gameObject, iTween.Hash("position", targetposition, "delay", singletime, "time", singletime, "easetype", iTween.EaseType.linear));
	}

	/// <summary>
	/// Left empty so outside calls do not move the resounder. Code in this class places it through
	/// base.UpdatePosition.
	/// </summary>
	public override void UpdatePosition()
	{
	}
}


[CannotEdit, LocationAttribute(Location.face), OccupiesWholeFace, Layer(Layer.ground), Transparent]
public class ResounderGhost : EntityController
{
	public List<EntityData> parents;
	
	
	/// <summary>
	/// On reload, otherdata is split on commas and each ID is looked up. When param is given, it is
	/// the parent list, and their IDs are joined into otherdata; parents with IDs 3 and 7 give
	/// "3,7". Both paths register the ghost with ResounderCoordinator.
	/// </summary>
	public override void OnCreate(object param)
	{
		if(param == null)
		{
			if(data.otherdata == string.Empty)
			{
				Debug.LogError("should have been passed constructor");
			}
			string[] parentids = data.otherdata.Split(',');
			parents = new List<EntityData>();
			foreach(string pid in parentids)
			{
				EntityData ins = level.GetEntityWithID(int.Parse(pid));
				parents.Add(ins);
			}
		}
		else
		{
			parents = (List<EntityData>) param;
			
			data.otherdata = string.Empty;
			
			for(int i = 0 ; i < parents.Count; i++)
			{
				EntityData element = parents[i];
				if( i > 0)
					data.otherdata += ",";
				
				data.otherdata += element.GetID();
			}

		}

		ResounderCoordinator.AddGhost(this);
	}

	public override void Tick ()
	{
	}

	public override void UpdateLogic(){	}

	public override void OnDestroy(){}
}

[OccupiesWholeFace, Transparent, Layer(Layer.ground), Location(Location.face), OccupiesWholeVolume]
public class ResounderManager : EntityController
{
	public List<EntityData> resounders;
	
	
	/// <summary>
	/// The four archetypes are the two tangent directions of the manager's face and their inverses.
	/// An empty otherdata means a fresh manager. It spawns one Resounder per archetype at its own
	/// position and saves their IDs as "a,b,c,d". Otherwise it reads back the first four saved IDs,
	/// so otherdata must hold at least four.
	/// </summary>
	public override void OnCreate(object param)
	{
		Pair<Direction> ds = parent.data.position.face.TangentDirections();
		Direction[] archetypes = {ds.x, ds.x.Invert(), ds.y, ds.y.Invert()};
		
		resounders = new List<EntityData>();

		EntityManager m = parent.voxel.GetComponent<EntityManager>();
		if(data.otherdata == string.Empty)
		{
			//create resounders
			for(int i = 0; i < 4; i++)
			{
				Resounder.ResounderConstructor c = new Resounder.ResounderConstructor();
				c.manager = this;
				c.forward = archetypes[i];
				
				Entity ent = m.SpawnEntity<Resounder>(parent.data.position, c);
				resounders.Add( ent.data);
				
				// Puts a comma before every ID except the first.
				if(i > 0)
					data.otherdata += ",";
				
				data.otherdata += (ent.data.GetID().ToString());
			}
		}
		else
		{
			string[] resounderids = data.otherdata.Split(',');
			for(int i = 0 ; i < 4; i++)
			{
				int id = int.Parse(resounderids[i]);
				EntityData resounder = voxel.level.GetEntityWithID(id);
				resounders.Add(resounder);
			}
		}
		
		ResounderCoordinator.AddResounderManager(this);
	}

	/// <summary>
	/// On every tick while ResounderCoordinator.activateresounders is set, each resounder is
	/// un-absorbed, moved to layer 9 and re-placed without stepping.
	/// </summary>
	public override void Tick()
	{
		if(ResounderCoordinator.activateresounders)
		{
			foreach(EntityData ent in resounders)
			{
				Resounder res = (Resounder) ent.entity.controller;
				res.absorbed = false;
				ent.entity.gameObject.layer = 9;
				res.MoveTile(true);
			}
		}
	}		
	
	public override void UpdateLogic(){}
	/// <summary>
	/// Unregisters first, then destroys every resounder entity this manager spawned or loaded.
	/// </summary>
	public override void OnDestroy()
	{
		ResounderCoordinator.RemoveResounderManager(this);
		foreach(EntityData ins in resounders)
		{
			ins.entity.Destroy();
		}
	}

}


/// <summary>
/// Behaviour comes only from its attributes; every callback is empty.
/// </summary>
[Transparent, Layer(Layer.ground), Location(Location.face), Static]
public class Sentry : EntityController
{
	public override void OnCreate(object param){}
	public override void Tick(){}
	public override void UpdateLogic(){}
	public override void OnDestroy(){}
}


[Transparent, Static, Layer(Layer.ground), Location(Location.face), ObstructPlayer]
public class SmWall : EntityController
{
	public override void OnCreate(object param){}
	public override void Tick(){}
	public override void UpdateLogic(){}
	public override void OnDestroy(){}
}


[Location(Location.face), Obsolete, OccupiesWholeFace]
public class Spawn : EntityController
{
	public override void OnCreate(object param){}
	public override void Tick(){}
	public override void UpdateLogic(){}
	public override void OnDestroy(){}
}
	


/// <summary>
/// Behaviour comes only from its attributes; every callback is empty.
/// </summary>
[Static, OccupiesWholeFace, Unplantable, Layer(Layer.ground), Location(Location.face), Insulates, ObstructPlayer]
public class Wall : EntityController
{
    public override void OnCreate(object param)
	{
	}

	public override void Tick ()
	{
	}

	public override void UpdateLogic(){	}

	public override void OnDestroy(){}
}



[UpdateOnModifyVoxels, ObstructPlayer, DontObstructHandle, Location(Location.volume), Layer(Layer.ground), Freezable]
public class Whale : EntityController
{
    public const float fadetime = 1.5f;
	const float fallspeed = 1f;

	/// <summary>
	/// Child objects named WhaleMeshes and WhaleMeshes_Collar. The generated arm mesh and collar
	/// mesh are written into their MeshFilters.
	/// </summary>
	GameObject meshchild;
	GameObject meshchild_collar;

	/// <summary>
	/// distances is the latest HandlebarProjectionAbout result for the logical position, one entry
	/// per direction 0 to 5. visualdistances is what the mesh currently shows, and olddistances is
	/// the previous visual set, used as the start of a transition.
	/// </summary>
	public int[] distances;
	public int[] visualdistances;
	/// <summary>
	/// Direction.MAX means no step is being shown, and RecalcMesh then draws the static shape.
	/// </summary>
	public Direction visualmovedir;

	public int[] olddistances;
	
	/// <summary>
	/// Two parallel queues filled by TryPush and consumed from index 0 by PopNewWhaleMesh, so
	/// entries play in push order.
	/// </summary>
	public List<int[]> distancestack;
	public List<Direction> movedirstack;

	/// <summary>
	/// World position when the current visual step began. SetMaterial measures the distance
	/// travelled from it.
	/// </summary>
	Vector3 movingfrom;
    /// <summary>
    /// Total delay of the animations already queued. Each new tween starts after it and extends it,
    /// which chains the moves.
    /// </summary>
    float animationlength;

    public void WhaleMoveStart()
	{
		PopNewWhaleMesh();
	}

    /// <summary>
    /// With an empty queue it snaps the visuals to the logical distances and shows no movement.
    /// Otherwise the previous visual set becomes the old one, and the next queued distances and
    /// direction are shown. Both paths reset movingfrom to the current position.
    /// </summary>
    public void PopNewWhaleMesh()
	{
		if(movedirstack.Count == 0)
		{
			visualdistances = distances;
			olddistances = visualdistances;
			visualmovedir = Direction.MAX;
			movingfrom = parent.transform.position;
		}
		else
		{
			olddistances = visualdistances;
			visualdistances = distancestack[0];
			distancestack.RemoveAt(0);
			visualmovedir = movedirstack[0];
			movedirstack.RemoveAt(0);
			movingfrom = parent.transform.position;
		}
		
		RecalcMesh();
	}
    
    public override void OnCreate(object param)
	{
		// Both named children must exist, or t is null and the next line fails.
		Transform t = Parent.transform.FindChild("WhaleMeshes");
		meshchild = t.gameObject;
		
		t = Parent.transform.FindChild("WhaleMeshes_Collar");
		meshchild_collar = t.gameObject;
	
		UpdatePosition();
		
		
		distancestack = new List<int[]>();
		movedirstack = new List<Direction>();
		// Recorded after UpdatePosition, so SetMaterial below starts _Amount at 0.
		movingfrom = parent.transform.position;

		SetMaterial();
		
		visualmovedir = Direction.MAX;
		
		// visualdistances and olddistances are still null here, so RecalcMesh fills them from the
		// fresh distances.
		RecalcMesh();
    }

	/// <summary>
	/// _Amount is the world distance moved since movingfrom; half a unit into a step gives 0.5.
	/// </summary>
	public void SetMaterial()
	{
		float amount = Vector3.Distance(parent.transform.position, movingfrom);
		meshchild.renderer.material.SetFloat("_Amount", amount);
		meshchild_collar.renderer.material.SetFloat("_Amount", amount);
	}


	/// <summary>
	/// Updates _Amount each tick, then fades the colour of the second material. A ray from the
	/// camera stops half a unit short of the whale; a hit on the masked layers fades it toward
	/// half-transparent black, and no hit fades it toward clear.
	/// </summary>
	public override void Tick()
	{
		SetMaterial();

		if(data == null || data.entity == null)
			return;
		
		GameObject g = data.entity.gameObject;
		Camera main = Camera.mainCamera;

		Vector3 camtoball = g.transform.position - main.transform.position;
		Ray camray = new Ray(main.transform.position , camtoball);

		float distance = camtoball.magnitude;
		bool testvisibility = true;

		RaycastHit hit;
		// The distance check keeps the ray length distance - .5f from going negative.
		if(distance >= .5f && Physics.Raycast(camray, out hit, distance - .5f, 16640))
		{
			testvisibility = false;
		}


		Material mat = g.renderer.materials[1];
		
		Color currcol = mat.GetColor("_Color");

		Color targetcol;
		if(testvisibility)
			targetcol = Color.clear;
		else
			targetcol = new Color(0, 0, 0, .5f);
			
		// The blend factor is deltaTime*4; at 60 frames per second that is about 0.067, so each
		// frame closes roughly 6.7% of the remaining gap.
		currcol = Color.Lerp(currcol, targetcol, Time.deltaTime * 4);

		mat.SetColor("_Color", currcol);
		
	}
	
	public override void UpdateLogic(){}

	/// <summary>
	/// RecalcMesh hides both meshes when frozen is true and rebuilds them otherwise.
	/// PopNewWhaleMesh then takes the next queued step, or snaps the visuals.
	/// </summary>
	public override void OnFreeze()
	{
		base.OnFreeze();
		
		RecalcMesh();
		PopNewWhaleMesh();
	}
	
	public override void OnThaw()
	{
		base.OnThaw();
		RecalcMesh();
		PopNewWhaleMesh();
	}

	/// <summary>
	/// The move fails if the level has a point at the target cell. When the level is frozen, both
	/// the old and target cells also need an incubator. Each pushable entity in the target is asked
	/// to move too. Because of &amp;&amp;, once compatible is false, later pushables are not asked.
	/// Any other entity must allow pushing through. On success data.position changes even when mock
	/// is true; mock only skips the animation and queue.
	/// </summary>
	public bool TryPush(Direction dir, Direction gravity, bool mock)
	{
		Triple old = data.position.volume.location;
		Triple target = old + dir.ToTriple();
		if( voxel.level.HasPoint(target))
			return false;

		if(voxel.level.frozen)
		{
			if(!level.IncubatorAt(old))
				return false;
			if(!level.IncubatorAt(target))
				return false;
		}

		List<EntityData> ents = voxel.level.GetEntsOverlappingVolume(target);
		bool compatible = true;
		if(ents.Count > 0)
		{
			foreach(EntityData e in ents)
			{
				if(Entity.IsPushable(e.type))
				{
					compatible = compatible && ((Ball)e.entity.controller).TryPush(dir, gravity, mock);
				}
				else if(!Entity.CanPushThrough(e.type))
				{
					compatible = false;
					break;
				}
			}
		}

		if(compatible)
		{
			data.position = new Position(target);

			if(!mock)
			{
				// The move animation starts after the queued ones. The distances at the new cell
				// and the push direction are queued together, so the mesh can show this step when
				// it is popped.
				AddAnim(data.position.volume.location, Player.fliptime / 2);
				Triple ppos = data.position.volume.location;
				distancestack.Add(parent.voxel.level.HandlebarProjectionAbout(ppos));
				movedirstack.Add(dir);
			}
			
			return true;
		}

		return false;
	}

	
	/// <summary>
	/// strong snaps the visuals to the new distances when no step is showing. If the whale is then
	/// free, it fades out and its entity is destroyed.
	/// </summary>
	public override void OnVolumeModified(bool pendingfreeze, bool strong)
	{
		RecalcMesh(Direction.MAX, strong);
		if(Free(pendingfreeze))
		{
			AddFade(Player.fliptime / 2);
			voxel.entitymanager.DestroyEntity(data, true);
		}
	}

	/// <summary>
	/// When a freeze is pending or the level is frozen, a BallSlot must be at the whale's cell, or
	/// it is not free. Otherwise it is free only if no direction has a distance in the range 0 to
	/// 49. For example, distances of -1, 50 and 60 count as free, but a 3 in any direction does
	/// not.
	/// </summary>
	public bool Free(bool pendingfreeze)
	{
		if(pendingfreeze || level.frozen)
		{
			//check for ball slot
			if(!level.HasEntsOfTypesPositionedInVol(typeof(BallSlot), data.position.volume.location))
			{
				return false;
			}
		}
		
		bool free = true;
		
		for(int i = 0; i < distances.Length; i++)
		{
			if(distances[i] >= 0 && distances[i] < 50)
			{
				free = false;
			}
		}

		return free;
	}
	
	void HideMesh()
	{
		MeshFilter mf = meshchild.GetComponent<MeshFilter>();
		Mesh sharedmesh = mf.sharedMesh;
		// Clears both meshes only when the main mesh has vertices, so repeated calls while frozen
		// do nothing.
		if(mf.sharedMesh.vertices.Length > 0)
		{
			sharedmesh.Clear();
			MeshFilter mfc = meshchild_collar.GetComponent<MeshFilter>();
			mfc.sharedMesh.Clear();
		}
	}
	
	public void RecalcMesh()
	{
		RecalcMesh(Direction.MAX, false);
	}


	/// <summary>
	/// When frozen this only hides the meshes. Otherwise it refreshes distances from the level,
	/// picks the visual sets and builds one arm per direction. Each arm is a square tube 2/3 of an
	/// edge wide; half its width is edgesize/3. It runs from the centre to (2d - 1) times half an
	/// edge. With edgesize 1 and d = 2, the arm ends 1.5 units out. Distances of 50 or more get no
	/// collar cap.
	/// </summary>
	public void RecalcMesh(Direction movedirection, bool strong)
	{
		if(frozen)
		{
			HideMesh();
			return;
		}

		MeshData m = new MeshData();
		MeshData mc = new MeshData();

		float edgesize = VoxelRenderer.edgesize;

		float sideoffset = edgesize / 2;

		Triple pos = data.position.volume.location;
		distances = parent.voxel.level.HandlebarProjectionAbout( pos);

		// strong snaps both visual sets only when no step is showing; otherwise only missing sets
		// are filled, keeping a transition in progress.
		if(strong && visualmovedir == Direction.MAX)
		{
			visualdistances = distances;
			olddistances = visualdistances;
		}
		else
		{
			if(visualdistances == null)
			{
				visualdistances = distances;
			}
			
			if(olddistances == null)
			{
				olddistances = visualdistances;
			}
		}

		for(int i = 0; i < 6; i++)
		{
			Direction possibledir = (Direction) i;

			Vector3 normal = possibledir.ToVector();
			Pair<Vector3> tans = possibledir.TangentVectors();

			int ldistance = visualdistances[i];
			int odistance = olddistances[i];

			// Static case: four side quads reach the visual distance, with the distance carried in
			// the v texture coordinate, plus a collar cap just inside the end.
			if(visualmovedir == Direction.MAX)
			{
				Vector3 slimtan = tans.x * sideoffset * 2f/3;
				Vector3 topcenter = normal * sideoffset;
				Vector3 slimcosine = tans.y * sideoffset * 2f/3;

				Vector3 nc = Vector3.zero;

				Vector2 tdown = new Vector2(0, ldistance);
				Vector2 tup = new Vector2(1, ldistance);
				Vector2 tnow = new Vector2(1, .5f);
				Vector2 upos = new Vector2(0, .5f);

				Vector3 coll = Vector3.zero;
				Vector3 norm = Vector3.zero;
				
				
				//slim y plane
				m.AddNormaledQuad(nc - slimcosine + ((2*ldistance - 1)) * topcenter - slimtan, nc - slimcosine + ((2*ldistance - 1)) * topcenter + slimtan, nc - slimcosine + (0) * topcenter + slimtan, nc - slimcosine + (0) * topcenter - slimtan, norm, norm, coll, coll, tdown, tup, tnow, upos);
				m.AddNormaledQuad(nc + slimcosine + ((2*ldistance - 1)) * topcenter + slimtan, nc + slimcosine + ((2*ldistance - 1)) * topcenter - slimtan, nc + slimcosine + (0) * topcenter - slimtan, nc + slimcosine + (0) * topcenter + slimtan, norm, norm, coll, coll, tdown, tup, tnow, upos);
				
				//slim x plane
				m.AddNormaledQuad(nc + slimtan + ((2*ldistance - 1)) * topcenter - slimcosine, nc + slimtan + ((2*ldistance - 1)) * topcenter + slimcosine, nc + slimtan + (0) * topcenter + slimcosine, nc + slimtan + (0) * topcenter - slimcosine, norm, norm, coll, coll, tdown, tup, tnow, upos);
				m.AddNormaledQuad(nc - slimtan + ((2*ldistance - 1)) * topcenter + slimcosine, nc - slimtan + ((2*ldistance - 1)) * topcenter - slimcosine, nc - slimtan + (0) * topcenter - slimcosine, nc - slimtan + (0) * topcenter + slimcosine, norm, norm, coll, coll, tdown, tup, tnow, upos);

				if(ldistance < 50)
				{
					mc.AddNormaledQuad(nc - slimcosine + (2*ldistance - 1 - .1f) * topcenter - slimtan, nc - slimcosine + (2*ldistance - 1 - .1f) * topcenter + slimtan, nc + slimcosine + (2*ldistance - 1 - .1f) * topcenter + slimtan, nc + slimcosine + (2*ldistance - 1 - .1f) * topcenter - slimtan, coll, coll, coll, coll, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);	//flat down	
				}
			}
			else if(visualmovedir.ParallelTo(possibledir))
			{
				Vector3 slimtan = tans.x * sideoffset * 2f/3;
				Vector3 topcenter = normal * sideoffset;
				Vector3 slimcosine = tans.y * sideoffset * 2f/3;
				
				
				Vector3 nc = Vector3.zero;
				
				Vector2 ttt = new Vector2(1, 1);
				Vector3 movementnormal = -visualmovedir.ToVector();
				
				
				int rdistance = 2*odistance - 1;

				//slim y plane
				m.AddNormaledQuad(nc - slimcosine + rdistance * topcenter - slimtan, nc - slimcosine + rdistance * topcenter + slimtan, nc - slimcosine + (0) * topcenter + slimtan, nc - slimcosine + (0) * topcenter - slimtan, movementnormal, movementnormal, Vector3.zero, Vector3.zero, ttt, ttt, ttt, ttt);
				m.AddNormaledQuad(nc + slimcosine + rdistance * topcenter + slimtan, nc + slimcosine + rdistance * topcenter - slimtan, nc + slimcosine + (0) * topcenter - slimtan, nc + slimcosine + (0) * topcenter + slimtan, movementnormal, movementnormal, Vector3.zero, Vector3.zero, ttt, ttt, ttt, ttt);
				
				//slim x plane
				m.AddNormaledQuad(nc + slimtan + rdistance * topcenter - slimcosine, nc + slimtan + rdistance * topcenter + slimcosine, nc + slimtan + (0) * topcenter + slimcosine, nc + slimtan + (0) * topcenter - slimcosine, movementnormal, movementnormal, Vector3.zero, Vector3.zero, ttt, ttt, ttt, ttt);
				m.AddNormaledQuad(nc - slimtan + rdistance * topcenter + slimcosine, nc - slimtan + rdistance * topcenter - slimcosine, nc - slimtan + (0) * topcenter - slimcosine, nc - slimtan + (0) * topcenter + slimcosine, movementnormal, movementnormal, Vector3.zero, Vector3.zero, ttt, ttt, ttt, ttt);
				
				
				
				
				if(ldistance < 50)
				{
					mc.AddNormaledQuad(nc - slimcosine + (rdistance - .1f) * topcenter - slimtan, nc - slimcosine + (rdistance - .1f) * topcenter + slimtan, nc + slimcosine + (rdistance - .1f) * topcenter + slimtan, nc + slimcosine + (rdistance - .1f) * topcenter - slimtan, movementnormal, movementnormal, movementnormal, movementnormal, ttt, ttt, ttt, ttt);	//flat down	
				}
			}
			else
			{
				// For arms across the move, the tangent basis is rebuilt from the move direction
				// and its cross product with the arm, so the sides line up with the motion. Quads
				// at the old length rdistance and the new length fdistance are mixed, with a quad
				// joining the two ends. Caps are added at each end where that distance is below
				// 50.
				tans = new Pair<Vector3>( visualmovedir.ToVector(), Triple.Cross(possibledir.ToTriple(), -visualmovedir.ToTriple()).ToVector() );
				

				
				Vector3 slimtan = tans.x * sideoffset * 2f/3;
				Vector3 topcenter = normal * sideoffset;
				Vector3 slimcosine = tans.y * sideoffset * 2f/3;
				
				
				Vector3 nc = Vector3.zero;
				Vector2 ttt = Vector2.one * .66666f;
				Vector3 lnormal = -visualmovedir.ToVector();
				Vector3 mnormal = Vector3.zero;


				
				int rdistance = 2*odistance - 1;
				int fdistance = 2*ldistance - 1;

				//slim y plane
				m.AddNormaledQuad(nc - slimcosine + rdistance * topcenter - slimtan, nc - slimcosine + rdistance * topcenter + slimtan, nc - slimcosine + (0) * topcenter + slimtan, nc - slimcosine + (0) * topcenter - slimtan, mnormal, lnormal, lnormal, mnormal, ttt, ttt, ttt, ttt);
				m.AddNormaledQuad(nc - slimcosine + fdistance * topcenter + slimtan, nc - slimcosine + fdistance * topcenter + slimtan, nc - slimcosine + (0) * topcenter + slimtan, nc - slimcosine + (0) * topcenter + slimtan, lnormal, mnormal, mnormal, lnormal, ttt, ttt, ttt, ttt);

				m.AddNormaledQuad(nc + slimcosine + rdistance * topcenter + slimtan, nc + slimcosine + rdistance * topcenter - slimtan, nc + slimcosine + (0) * topcenter - slimtan, nc + slimcosine + (0) * topcenter + slimtan, lnormal, mnormal, mnormal, lnormal, ttt, ttt, ttt, ttt);
				m.AddNormaledQuad(nc + slimcosine + fdistance * topcenter + slimtan, nc + slimcosine + fdistance * topcenter + slimtan, nc + slimcosine + (0) * topcenter + slimtan, nc + slimcosine + (0) * topcenter + slimtan, mnormal, lnormal, lnormal, mnormal, ttt, ttt, ttt, ttt);

				
				//slim x plane
				m.AddNormaledQuad(nc + slimtan + fdistance * topcenter - slimcosine, nc + slimtan + fdistance * topcenter + slimcosine, nc + slimtan + (0) * topcenter + slimcosine, nc + slimtan + (0) * topcenter - slimcosine, mnormal, mnormal, mnormal, mnormal, ttt, ttt, ttt, ttt);
				m.AddNormaledQuad(nc - slimtan + rdistance * topcenter + slimcosine, nc - slimtan + rdistance * topcenter - slimcosine, nc - slimtan + (0) * topcenter - slimcosine, nc - slimtan + (0) * topcenter + slimcosine, mnormal, mnormal, mnormal, mnormal, ttt, ttt, ttt, ttt);

				m.AddNormaledQuad(nc + slimtan + fdistance * topcenter - slimcosine, nc + slimtan + fdistance * topcenter + slimcosine, nc + slimtan + rdistance * topcenter + slimcosine, nc + slimtan + rdistance * topcenter - slimcosine, lnormal, lnormal, lnormal, lnormal, ttt, ttt, ttt, ttt);

				

				if(odistance < 50)
				{
					mc.AddNormaledQuad(nc - slimcosine + (rdistance - .1f) * topcenter - slimtan, nc - slimcosine + (rdistance - .1f) * topcenter + slimtan, nc + slimcosine + (rdistance - .1f) * topcenter + slimtan, nc + slimcosine + (rdistance - .1f) * topcenter - slimtan, Vector3.zero, lnormal, lnormal, Vector3.zero, ttt, ttt, ttt, ttt);	//flat down	
				}
				if(ldistance < 50)
				{
					mc.AddNormaledQuad(nc - slimcosine + (fdistance - .1f) * topcenter + slimtan, nc - slimcosine + (fdistance - .1f) * topcenter + slimtan, nc + slimcosine + (fdistance - .1f) * topcenter + slimtan, nc + slimcosine + (fdistance - .1f) * topcenter + slimtan, lnormal, mnormal, mnormal, lnormal, ttt, ttt, ttt, ttt);
				}
				
			}
			}

		MeshFilter mf = meshchild.GetComponent<MeshFilter>();
		// Writes the arm mesh and the collar mesh into their children's MeshFilters.
		m.BuildSingleMesh(false, true, mf);

		MeshFilter mfc = meshchild_collar.GetComponent<MeshFilter>();
		mc.BuildSingleMesh(false, true, mfc);
		
	}

	public override void OnDestroy()
	{
	}
	
	/// <summary>
	/// Destroys each child's shared mesh when the GameObject goes away. The null checks cover
	/// children or filters that are missing.
	/// </summary>
	public override void OnGameObjectDestroy(){
		if(meshchild != null)
		{
			MeshFilter mf = meshchild.GetComponent<MeshFilter>();
			if(mf)
				Object.Destroy(mf.sharedMesh);
			
		}
		if(meshchild_collar != null)
		{
			MeshFilter mfc = meshchild_collar.GetComponent<MeshFilter>();
			if(mfc)
				Object.Destroy(mfc.sharedMesh);
		}

	}
	
	/// <summary>
	/// Cancels all tweens on the whale and restarts the animation timeline at a quarter flip time.
	/// It then snaps the position, drops any queued steps and rebuilds the mesh.
	/// </summary>
	public void ResetAnimation()
	{
		iTween.Stop(parent.gameObject);
		animationlength =  Player.fliptime / 4;

		UpdatePosition();
		distancestack.Clear();
		movedirstack.Clear();

		RecalcMesh();
	}

	/// <summary>
	/// Scales the whale to zero after the queued animations, then sends WhaleSound to its
	/// GameObject. With animationlength 0.2 and time 0.25, the fade runs from 0.2 to 0.45 and
	/// animationlength becomes 0.45.
	/// </summary>
	void AddFade(float time)
	{
		Hashtable ht = iTween.Hash( "scale",  
		                           Vector3.zero, 
		                           "time",
		                           time,
		                           "delay",
		                           animationlength,
		                           "easetype", 
		                           iTween.EaseType.easeInOutQuad,
		                           "oncompletetarget", 
		                           parent.gameObject,
		                           "oncomplete",
		                           "WhaleSound");
		
		iTween.ScaleTo(parent.gameObject, ht);
		animationlength += time; 
	}
	
	void AddAnim(Triple target, float time)
	{
		AddAnim(target, time, iTween.EaseType.easeOutQuad);	
	}

	
	/// <summary>
	/// Only raises the start delay of the next animation, never lowers it.
	/// </summary>
	public void AddAnimDelay(float mintime)
	{
		if(animationlength < mintime)
			animationlength = mintime;
	}
	
   	/// <summary>
   	/// Moves the whale to the grid cell scaled by edgesize, starting after the queued animations.
   	/// It sends WhaleMove to the GameObject when the move starts and WhaleMoveComplete when it
   	/// ends.
   	/// </summary>
   	void AddAnim(Triple target, float time, iTween.EaseType easetype)
    {
		Hashtable ht;

		ht = iTween.Hash( "position", 
		                 target.ToVector() * VoxelRenderer.edgesize, 
		        		 "time", 
		        		 time,
						 "delay",
						 animationlength,
						 "easetype", 
						 easetype,
		        		 "onstarttarget", 
		        		 parent.gameObject,
		        		 "onstart",
		        		 "WhaleMove",
		       			 "oncompletetarget", 
						 parent.gameObject,
		        		 "oncomplete",
		        		 "WhaleMoveComplete"
		        		);
        
        iTween.MoveTo(parent.gameObject, ht);

		// movingfrom is reset when the move is queued, not when the move starts.
		movingfrom = parent.transform.position;
		SetMaterial();
        animationlength += time; 

    }
}
