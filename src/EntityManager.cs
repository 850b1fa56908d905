using UnityEngine;
using System;
using System.Collections.Generic;

// keeps the level's entities as objects: spawns them from their prefabs, destroys them, and hands on the
// player's moves, freezing and the logic update to their controllers
public class EntityManager : MonoBehaviour
{
	public List<Entity> entities = new List<Entity>();

	public static bool dofreeze = false;
	public static bool dothaw = false;
	public static bool ShouldUpdateLogic = false;

	Voxel voxel { get { return GetComponent<Voxel>(); } }

	// makes the object of an entity whose data is in the level already
	public Entity Spawn(EntityData data)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/" + data.type.Name, typeof(GameObject));
		GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
		go.name = data.type.Name;
		if (Entity.IsStatic(data.type)) {
			GameObject statics = GameObject.Find("Entities_Static");
			if (statics != null)
				go.transform.parent = statics.transform;
		}
		Entity entity = go.GetComponent<Entity>();
		entity.voxel = voxel;
		entity.data = data;
		data.entity = entity;
		// a drag saved with the level goes on now that its entity is there
		if (data.state == EntityData.State.dragging)
			data.state = EntityData.State.dragging;
		entities.Add(entity);
		entity.OnStart();
		return entity;
	}

	public Entity SpawnEntity(Type type, Position position, object param)
	{
		EntityData data = new EntityData(EntityData.State.positioned, type, position);
		data.constructorparam = param;
		voxel.level.AddEntity(data);
		return Spawn(data);
	}

	public Entity SpawnEntity<T>(Position position, object param) where T : EntityController
	{
		return SpawnEntity(typeof(T), position, param);
	}

	// the editor's placement: the type's layer, a whole face, the volume in front of a face, and a free place
	public Entity TrySpawnEntityAt(Position position, Type type)
	{
		Position p = position.ChangeLayer(Entity.Layer(type));
		if (Entity.OccupiesWholeFace(type))
			p = p.Occupy();
		if (p.location == Position.Location.other || !Entity.AcceptableLocation(type, p.location))
			return null;
		if (Entity.VolumeOccupying(type) && p.location == Position.Location.face)
			p = p.NormalVolume();
		if (voxel.level.GetEntAtExact(p) != null || (p.location == Position.Location.volume && voxel.level.HasPoint(p.volume.location)))
			return null;
		return SpawnEntity(type, p, null);
	}

	public void DestroyEntity(Entity e)
	{
		DestroyEntity(e.data, false);
	}

	public void DestroyEntity(EntityData data)
	{
		DestroyEntity(data, false);
	}

	// fade keeps the object for the whale's fade before it goes
	public void DestroyEntity(EntityData data, bool fade)
	{
		Entity e = data.entity;
		voxel.level.RemoveEntity(data);
		entities.Remove(e);
		e.controller.OnDestroy();
		Destroy(e.gameObject, fade ? Whale.fadetime : 0);
	}

	// the objects go, the level's entity data stays
	public void DestroyAllObjects()
	{
		foreach (Entity e in entities)
			Destroy(e.gameObject);
		entities.Clear();
	}

	public void OnPlayerMove(Face oldface, Face newface)
	{
		foreach (Entity e in entities.ToArray())
			e.controller.OnPlayerMove(oldface, newface);
		ResounderCoordinator.OnPlayerMove(oldface, newface);
	}

	public void OnPlayerMoveFinished(Face oldface, Face newface)
	{
		foreach (Entity e in entities.ToArray())
			e.controller.OnPlayerMoveFinished(oldface, newface);
		ResounderCoordinator.OnPlayerMoveFinished(oldface, newface);
	}

	public void OnFreeze()
	{
		foreach (Entity e in entities)
			if (Entity.IsFreezable(e.data.type))
				e.controller.OnFreeze();
	}

	public void OnThaw()
	{
		foreach (Entity e in entities)
			if (Entity.IsFreezable(e.data.type))
				e.controller.OnThaw();
	}

	void Update()
	{
		if (dofreeze) {
			dofreeze = false;
			SoundEffectManager.Play(SoundEffectManager.Sample.freeze);
			voxel.Freeze();
		}
		if (dothaw) {
			dothaw = false;
			SoundEffectManager.Play(SoundEffectManager.Sample.freeze);
			voxel.Thaw();
		}
		if (ShouldUpdateLogic) {
			ShouldUpdateLogic = false;
			foreach (Entity e in entities.ToArray())
				e.controller.UpdateLogic();
		}
	}
}
