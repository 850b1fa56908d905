/*
 * Connects a scene object to its entity data and to a behaviour controller, handles editor
 * dragging, and answers type questions from marker attributes. OnStart builds the controller by
 * reflection from data.type, and setting its Parent calls OnCreate once with the stored
 * constructor parameter. Each Update moves a dragged entity under the mouse and then calls
 * controller.Tick. Placement rules come from the static attribute helpers: an entity snaps either
 * to the nearest drag reference point (volume types) or to the face under the cursor, and only
 * where its location attribute allows and nothing else sits. EntityController turns the data
 * position into a transform and shows or removes ice blocks on freeze and thaw.
 */
using System;
using System.Linq;
using Utility;
using UnityEngine;
using System.Reflection;

public class Entity : MonoBehaviour
{
	/// <summary>
	/// Applied in Start only when running inside the in-game editor.
	/// </summary>
	public Material editorspecificmaterial; //if set, this material will be used while in editor/editor-play
	public EntityData data;
	public EntityController controller;
	[HideInInspector] public Voxel voxel;
	protected bool frozen = false;
	
	/// <summary>
	/// Forwards Unity's destroy to the controller, which must already exist.
	/// </summary>
	public void OnDestroy() {
		controller.OnGameObjectDestroy();
	}
	
	
	#region sounds and misc actions
	public void PushSound() {
		SoundEffectManager.PlayHigh(SoundEffectManager.Sample.push);
	}
	public void HitSound() {
		SoundEffectManager.PlayHigh(SoundEffectManager.Sample.hit);
	}
	public void FallSound() {
		SoundEffectManager.PlayHigh(SoundEffectManager.Sample.fall);
	}
	public void WhaleSound() {
		SoundEffectManager.PlayHigh(SoundEffectManager.Sample.whaledie);
	}
	/// <summary>
	/// Only valid when the controller is a Whale; the cast throws otherwise.
	/// </summary>
	public void WhaleMove() {
		SoundEffectManager.PlayExact(SoundEffectManager.Sample.whalemove);
		((Whale)controller).WhaleMoveStart(); //hacky but needed to push whales
	}

	public void WhaleMoveComplete() {
		((Whale)controller).PopNewWhaleMesh(); //hacky but needed to push whales
	}
	#endregion
	
	
	
	
	//---------------------------
	//unity methods
	void Start() {
		if (editorspecificmaterial != null) {
			if (Voxel.IsInGameEditor()) {
				renderer.material = editorspecificmaterial;
			}
		}
	}
	
	void OnDrawGizmos()
	{
		if (voxel == null) return;
		// In orbit mode a yellow ray shows the player's forward move direction.
		if (voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.Orbit && data.type == typeof(Player)) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawRay(transform.position, data.faceorientation_moveforward.ToVector());
		}
		// Outlines each drag reference point of a placed volume entity as a cell-sized wire cube.
		if (data.state == EntityData.State.positioned && VolumeOccupying(data.type) && data.dragRefPoints != null) {
			foreach (Triple t in data.dragRefPoints) {
				Gizmos.DrawWireCube(t.ToVector() * VoxelRenderer.edgesize, Vector3.one * VoxelRenderer.edgesize);
			}
		}
	}
	
	/// <summary>
	/// Must run before the first Update, which calls controller.Tick. The type needs a public
	/// parameterless constructor; setting Parent also runs OnCreate.
	/// </summary>
	public void OnStart()
	{
		Type type = data.type;
		ConstructorInfo constructor = type.GetConstructor(new Type[] {});

		controller = (EntityController)constructor.Invoke(new object[] {});
		controller.Parent = this;
		
		controller.UpdatePosition();
	}
	
	
	void Update()
	{
		// Only the dragging state needs per-frame work before the controller ticks.
		switch (data.state) {
		case EntityData.State.positioned:    break;
		case EntityData.State.dragging:      Dragging();    break;
		};
		
		controller.Tick();
	}
	
	//---------------------------
	
	//external handling
	public void Destroy() {
		// Removal goes through the EntityManager on the voxel rather than Object.Destroy.
		voxel.GetComponent<EntityManager>().DestroyEntity(this);
	}
	
	//---------------------------
	
	private void VolumeDragCalc()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		float mindist = 1000;
		Triple volumepos = Triple.zero;
		bool found = false;
		
		//distance from edge points
		foreach (Triple t in data.dragRefPoints) {
			Vector3 p = t.ToVector() * VoxelRenderer.edgesize;
			float dist = p.PointSegmentDistance(ray.origin, ray.origin + 1000 * ray.direction);
			if (dist < mindist) {
				mindist = dist;
				volumepos = t;
				found = true;
			}
		}
		
		if (found) {
			// Position and transform are only rewritten when the chosen cell changes, so a still
			// mouse causes no updates.
			if (!data.position.volume.Equals(volumepos))
			{
				data.position = new Position(volumepos);
				controller.UpdatePosition();
			}
		}
	}
	
	/// <summary>
	/// used for face and volume entities.
	/// update the face/volume this entity currently belongs to
	/// </summary>
	private void CalcDragPosition() {
		
		if (VolumeOccupying(data.type)) {
			VolumeDragCalc();
			return ;
		}
		
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// Only the voxel's own collider is tested, up to 100 units, so other entities don't block
		// the pick.
		bool hitsomething = voxel.collider.Raycast(ray, out hit, 100.0F);
		
		if (hitsomething) {
			// The hit triangle maps to its face through VoxelRenderer's triangle list, and the UVs
			// to a cell on that face.
			Face f = VoxelRenderer.triangle_list[hit.triangleIndex];
			Pair<int> facecoord = Level.UVsToFaceCoords(hit);
			Position p = f.FaceCoordToPosition(facecoord, voxel);
			
			Type t = data.type;

			// The type's layer is applied both before and after Occupy so the final position
			// carries it.
			p = p.ChangeLayer(Entity.Layer(t));
			
			if (OccupiesWholeFace(t))
				p = p.Occupy();
			p = p.ChangeLayer(Entity.Layer(t));
			
			if (p.location == Position.Location.other)
				return ;
			
			EntityData occupier = voxel.level.GetEntAtExact(p); //can be also "null"
			
			// Accepted only if the type may sit at this location and the spot is empty or already
			// holds this same entity.
			bool acceptable;
			if (!AcceptableLocation(data.type, p.location))
				acceptable = false;
			else if (occupier != null)
				if (occupier == this.data)
					acceptable = true;
				else
					acceptable = false;
			else
				acceptable = true;

			if (acceptable) {
				data.position = p;
				controller.UpdatePosition();
			}
		} else if (CanFloat(data.type)) {
			
			// With no hit, floating types hover 1.5 units in front of the camera along the mouse
			// ray.
			transform.position = ray.origin + 1.5f * ray.direction;
			
			data.position = new Position(Position.Location.floating, transform.position, transform.rotation);
		}
	}
	
	/// <summary>
	/// Each helper below just tests whether the entity type carries the matching marker attribute.
	/// </summary>
	public static bool OccupiesWholeFace(Type entitytype)
	{
		return AttributeHelper<OccupiesWholeFaceAttribute>.Has(entitytype);
	}
	public static bool OccupiesWholeVolume(Type entitytype)
	{
		return AttributeHelper<OccupiesWholeVolumeAttribute>.Has(entitytype);
	}
	public static bool ObstructsPlayer(Type entitytype)
	{
		return AttributeHelper<ObstructPlayerAttribute>.Has(entitytype);
	}
	public static bool CanPushThrough(Type entitytype)
	{
		return AttributeHelper<CanPushThroughAttribute>.Has(entitytype);
	}
	public static bool IsPushable(Type entitytype)
	{
		return AttributeHelper<PushableAttribute>.Has(entitytype);
	}
	public static bool IsStatic(Type entitytype)
	{
		return AttributeHelper<StaticAttribute>.Has(entitytype);
	}
	public static bool IsTransparent(Type entitytype)
	{
		return AttributeHelper<TransparentAttribute>.Has(entitytype);
	}
	public static bool IsFreezable(Type entitytype)
	{
		return AttributeHelper<FreezableAttribute>.Has(entitytype);
	}
	public static bool IsObsolete(Type entitytype)
	{
		return AttributeHelper<ObsoleteAttribute>.Has(entitytype);
	}
	/// <summary>
	/// Negated: types are editable unless they carry CannotEditAttribute.
	/// </summary>
	public static bool CanEdit(Type entitytype)
	{
		return !AttributeHelper<CannotEditAttribute>.Has(entitytype);
	}
	public static bool UpdateOnModifyVoxels(Type entitytype)
	{
		return AttributeHelper<UpdateOnModifyVoxelsAttribute>.Has(entitytype);
	}
	public static bool Insulates(Type entitytype)
	{
		return AttributeHelper<InsulatesAttribute>.Has(entitytype);
	}
	public static bool Unplantable(Type entitytype)
	{
		return AttributeHelper<UnplantableAttribute>.Has(entitytype);
	}
	
	public static bool CanFloat(Type entitytype)
	{
		return AcceptableLocation(entitytype, Position.Location.floating);
	}
	
	/// <summary>
	/// Types without LayerAttribute default to the ground layer; only directly declared attributes
	/// count, since inherit is false.
	/// </summary>
	public static Position.Layer Layer(Type entitytype) {
		object[] attributes = entitytype.GetCustomAttributes(typeof(LayerAttribute), false);
		if (attributes.Length == 0) {
			return Position.Layer.ground;
		}
		LayerAttribute layer_att = (LayerAttribute)attributes[0];
		return layer_att.Layer;
	}
	
	/// <summary>
	/// No LocationAttribute means any location is allowed. Allowing volume also allows face:
	/// Locations {volume} accepts face and volume but rejects edge.
	/// </summary>
	public static bool AcceptableLocation(Type entitytype, Position.Location l)
	{
		object[] attributes = entitytype.GetCustomAttributes(typeof(LocationAttribute), false);
		if (attributes.Length == 0) {
			return true;
		}
		LocationAttribute location_att = (LocationAttribute)attributes[0];
		foreach (Position.Location loc in location_att.Locations) {
			if (loc == l) {
				return true;
			}
			if (loc == Position.Location.volume && l == Position.Location.face) {
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Unlike AcceptableLocation, a missing attribute means false; volume must be listed
	/// explicitly.
	/// </summary>
	public static bool VolumeOccupying(Type entitytype)
	{
		object[] attributes = entitytype.GetCustomAttributes(typeof(LocationAttribute), false);
		if (attributes.Length == 0) {
			return false;
		}
		LocationAttribute location_att = (LocationAttribute)attributes[0];
		foreach (Position.Location loc in location_att.Locations) {
			if (loc == Position.Location.volume) {
				return true;
			}
		}
		return false;
	}
	
	private void Dragging()
	{
		CalcDragPosition();
		
		// Releasing the left button ends the drag; volume entities then tell the level its volume
		// changed.
		if (Input.GetMouseButtonUp(0)) {
			data.state = EntityData.State.positioned;
			if (VolumeOccupying(data.type))
				voxel.level.OnVolumeModified();
		}
	}
}

/// <summary>
/// Base for per-type entity behaviour, bound to one Entity through Parent.
/// </summary>
public abstract class EntityController
{
	#region OVERRIDABLES
	
	//this is called when the game object is added to the scene
	public abstract void OnCreate(object param);
	
	//actions triggering should be in this method
	public abstract void UpdateLogic();
	
	//called every update cycle
	public abstract void Tick();
	
	//this is called when the game object is removed from the scene
	public abstract void OnDestroy();
	
	//called when game object is OnDestroyed() in monobehaviour
	public virtual void OnGameObjectDestroy() {}
	
	//when a triple in the volume is changed, this is called. used for ice calculation and drinkable
	public virtual void OnVolumeModified(bool pendingfreeze, bool strong) {}
	
	/// <summary>
	/// Edge and face entities are placed and also turned so their up axis follows the surface
	/// normal; volume entities are only moved; floating ones take their stored position and
	/// rotation.
	/// </summary>
	public virtual void UpdatePosition() {
		switch (parent.data.position.location) {
		case Position.Location.edge:
		case Position.Location.face:
			parent.transform.position = parent.data.position.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments);
			parent.transform.up = parent.data.position.Normal();
			break;
		case Position.Location.volume:
			parent.transform.position = parent.data.position.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments);
			break;
		case Position.Location.floating:
		case Position.Location.other:
			parent.transform.position = parent.data.position.Floating_pos();
			parent.transform.rotation = parent.data.position.Floating_rot();
			break;
		}
	}
	
	public virtual void OnPlayerMove(Face oldface, Face newface) {}
	
	public virtual void OnPlayerMoveFinished(Face oldface, Face newface) {}
	
	public virtual void OnFreeze() {
		
		
		// Any existing IceBlock children are removed first, walking from the last index, so
		// repeated freezes don't stack blocks; name matching is a case-insensitive substring test.
		for (int i = parent.transform.childCount-1; i >= 0; i--) {
			GameObject o = parent.transform.GetChild(i).gameObject;
			if (o.name.IndexOf("IceBlock", StringComparison.OrdinalIgnoreCase) >= 0) {
				UnityEngine.GameObject.Destroy(o);
			}
		}
		
		
		Triple pos = data.position.NormalVolume().volume.location;
		// A volume filled by a positioned BallSlot gets no ice block.
		if (level.HasEntsOfTypesPositionedInVol(typeof(BallSlot), pos)) {
			//shouldn't show, it's filled
			return ;
		}
		
		// Volume entities get a full ice block and face entities the bucket variant, each parented
		// at zero local offset; other locations get none but still count as frozen.
		if (data.position.location == Position.Location.volume) {
			this._iceblock = (GameObject)GameObject.Instantiate(VoxelRenderer.iceblock);
			_iceblock.transform.parent = parent.gameObject.transform;
			_iceblock.transform.localPosition = Vector3.zero;
			_iceblock.transform.localRotation = Quaternion.identity;
		} else if (data.position.location == Position.Location.face) {
			this._iceblock = (GameObject)GameObject.Instantiate(VoxelRenderer.iceblock_bucket);
			_iceblock.transform.parent = parent.gameObject.transform;
			_iceblock.transform.localPosition = Vector3.zero;
			_iceblock.transform.localRotation = Quaternion.identity;
		}
		frozen = true;
	}
	
	public virtual void OnThaw() {
		
		
		
		for (int i = parent.transform.childCount-1; i >= 0; i--) {
			GameObject o = parent.transform.GetChild(i).gameObject;
			if (o.name.IndexOf("IceBlock", StringComparison.OrdinalIgnoreCase) >= 0) {
				UnityEngine.GameObject.Destroy(o);
			}
		}
		frozen = false;
	}
	
	#endregion
	
	protected Entity parent;
	GameObject _iceblock;
	protected bool frozen = false;
	
	
	//helper fields
	protected Voxel voxel { get { return parent.voxel; } }
	protected Level level { get { return parent.voxel.level; } }
	protected EntityData data { get { return parent.data; } }
	/// <summary>
	/// parent is set before OnCreate so the data accessor works inside it; clearing
	/// constructorparam afterwards means the parameter is handed over only once.
	/// </summary>
	public Entity Parent
	{
		get { return parent; }
		set {
			parent = value;
			OnCreate(data.constructorparam);
			data.constructorparam = null;
		}
	}
}
