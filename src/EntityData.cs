/*
 * Holds the saved state of one placed object: type, cell position, three facing directions, paper,
 * sleep counter, ID and free text, plus drag data that is not serialized. Setting state to
 * dragging records the position and collects free cells along the three axes. IDs come from the
 * owning level the first time they are read, so Save always writes one. SortIntoBeams groups
 * entities by direction from a point and orders each group by distance.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;

[Serializable]
public class EntityData {
	[Serializable]
	public enum State {
		dragging,
		positioned,
	}

	public Type type;
	private State _state = State.positioned;
	public State state {
		get {
			return _state;
		}
		// Only entering dragging has side effects; the setter reads position and, for
		// volume-occupying types, entity, so both must be set first.
		set {
			_state = value;
			if (value == State.dragging) {
				draggingfrom = position;
				CalcDragRefPoints();
			}
		}
	}
	public string otherdata = String.Empty;
	public bool constantserialization = false;
	/// <summary>
	/// Once set, Save returns copies of this element instead of rebuilding it.
	/// </summary>
	private XmlElement serializationdat = null;
	/// <summary>
	/// -1 marks an entity with no ID yet.
	/// </summary>
	private int _id = -1;
	public bool HasID () {
		if (_id == -1) {
			return false;
		}
		return true;
	}
	public int GetID () {
		if (_id == -1) {
			_id = entity.voxel.level.GenerateID();
		}
		return _id;
	}
	public void SetID (int id) {
		// An ID may be set only while none has been assigned.
		Utility.Assert.Bool(_id == -1);
		_id = id;
	}
	public Position position;
	public Triple.Direction faceorientation_forward;
	public Triple.Direction faceorientation_right;
	public Triple.Direction faceorientation_moveforward;
	public Paper paper; // Even if the type has no paper, the paper is still persisted
						// To ensure that entities can be passed between being 'papered'
	public int sleep;

	[NonSerialized]
	public Entity entity;
	[NonSerialized]
	public object constructorparam;
	[NonSerialized]
	public Position draggingfrom;
	[NonSerialized]
	public List<Triple> dragRefPoints;

	/// <summary>
	/// Lists the start cell plus each cell up to 10 steps along every axis, both ways, that has no
	/// level point and no other entity. Blocked cells are skipped without ending the scan, so cells
	/// past an obstacle still count; at most 61 points result.
	/// </summary>
	void CalcDragRefPoints () {
		if (!Entity.VolumeOccupying(type)) return;
		dragRefPoints = new List<Triple>();
		Triple t = position.volume.location;
		Triple[] axises = { new Triple(1, 0, 0), new Triple(0, 1, 0), new Triple(0, 0, 1) };
		
		dragRefPoints.Add(t);
		for (int i = -10; i <= 10; i++) {
			if (i == 0) continue;
			foreach (Triple ax in axises) {
				Triple p = t + i * ax;
				if (entity.voxel.level.HasPoint(p)) continue;

				List<EntityData> others = entity.voxel.level.GetEntsOverlappingVolume(p);
				bool hasother = false;
				foreach (EntityData o in others) {
					if (o != this) {
						hasother = true;
						break;
					}
				}
				if (!hasother) dragRefPoints.Add(t + i * ax);
			}
		}
	}

	/// <summary>
	/// Shallow copy: reference-type fields such as dragRefPoints are shared with the original.
	/// </summary>
	public EntityData Clone () {
		return (EntityData) this.MemberwiseClone();
	}

	private EntityData () {}
	public EntityData (State _state, Type _type, Position _position) {
		type = _type;
		position = _position;
		sleep = 0;
		paper = new Paper();

		// Set after position because the state setter reads it.
		state = _state;
		faceorientation_forward = Triple.Direction.North;
		faceorientation_right = Triple.Direction.East;
		faceorientation_moveforward = Triple.Direction.North;
	}

	public static EntityData Load (System.Xml.XmlElement node) {
		EntityData ret = new EntityData();
		// Save writes only type.Name, so this needs the short name to resolve; case is ignored and
		// an unknown name throws.
		ret.type = Type.GetType(node.GetElementsByTagName("type")[0].InnerText, true, true);
		// The field, not the setter: a drag needs position and entity, so EntityManager.Spawn resumes it.
		ret._state = (State) Enum.Parse(typeof(State), node.GetElementsByTagName("state")[0].InnerText);
		ret.position = Position.Load((XmlElement) node.GetElementsByTagName("Position")[0]);
		ret.faceorientation_forward = (Triple.Direction) Enum.Parse(typeof(Triple.Direction), node.GetElementsByTagName("faceorientation_forward")[0].InnerText);
		ret.faceorientation_right = (Triple.Direction) Enum.Parse(typeof(Triple.Direction), node.GetElementsByTagName("faceorientation_right")[0].InnerText);
		ret.faceorientation_moveforward = (Triple.Direction) Enum.Parse(typeof(Triple.Direction), node.GetElementsByTagName("faceorientation_moveforward")[0].InnerText);
		ret.paper = Paper.Load((XmlElement) node.GetElementsByTagName("Paper")[0]);
		ret.sleep = int.Parse(node.GetElementsByTagName("sleep")[0].InnerText);
		// Only id and otherdata may be absent; any other missing element makes reading InnerText
		// throw.
		XmlNodeList idnodes = node.GetElementsByTagName("id");
		if (idnodes.Count == 0) {
			// No id, we'll get one later
		} else {
			ret.SetID(int.Parse(node.GetElementsByTagName("id")[0].InnerText));
		}
		
		XmlNodeList odnodes = node.GetElementsByTagName("otherdata");
		if (odnodes.Count > 0) {
			ret.otherdata = odnodes[0].InnerText;
		} else {
			ret.otherdata = String.Empty;
		}

		return ret;
	}
	public XmlElement Save (XmlDocument xmlDoc) {
		if (serializationdat != null) {
			return (XmlElement) xmlDoc.ImportNode(serializationdat, true);
		}
		XmlElement returnelement = xmlDoc.CreateElement(this.GetType().Name);

		XmlElement typenode = xmlDoc.CreateElement("type");
		typenode.InnerText = type.Name;
		returnelement.AppendChild(typenode);
		
		XmlElement statenode = xmlDoc.CreateElement("state");
		statenode.InnerText = EnumStrings<State>.GetString((int) state);
		returnelement.AppendChild(statenode);

		returnelement.AppendChild(position.Save(xmlDoc));
		
		XmlElement forwardnode = xmlDoc.CreateElement("faceorientation_forward");
		forwardnode.InnerText = EnumStrings<Triple.Direction>.GetString((int) faceorientation_forward);
		returnelement.AppendChild(forwardnode);
		
		XmlElement rightnode = xmlDoc.CreateElement("faceorientation_right");
		rightnode.InnerText = EnumStrings<Triple.Direction>.GetString((int) faceorientation_right);
		returnelement.AppendChild(rightnode);
		
		XmlElement moveforwardnode = xmlDoc.CreateElement("faceorientation_moveforward");
		moveforwardnode.InnerText = EnumStrings<Triple.Direction>.GetString((int) faceorientation_moveforward);
		returnelement.AppendChild(moveforwardnode);

		returnelement.AppendChild(paper.Save(xmlDoc));
		
		XmlElement sleepnode = xmlDoc.CreateElement("sleep");
		sleepnode.InnerText = sleep.ToString();
		returnelement.AppendChild(sleepnode);

		XmlElement id = xmlDoc.CreateElement("id");
		id.InnerText = GetID().ToString();
		returnelement.AppendChild(id);

		XmlElement od = xmlDoc.CreateElement("otherdata");
		od.InnerText = otherdata;
		returnelement.AppendChild(od);

		// Only BigWall_Planted caches its first output, so later changes to such an entity are not
		// written.
		if (type == typeof(BigWall_Planted)) {
			serializationdat = returnelement;
		}

		return returnelement;
	}

	/// <summary>
	/// Returns one list per direction except MAX, indexed by the direction's integer value.
	/// Entities for which HandleDistance returns a negative distance are left out, and each list is
	/// ordered by straight-line distance to point, nearest first.
	/// </summary>
	public static List<List<EntityData>> SortIntoBeams (List<EntityData> entities, Triple point) {
		List<List<EntityData>> ret = new List<List<EntityData>>();
		foreach (Triple.Direction d in Enum.GetValues(typeof(Triple.Direction))) {
			if (d == Triple.Direction.MAX) continue;
			ret.Add(new List<EntityData>());
		}
		
		foreach (EntityData ent in entities) {
			// Only add to collections where the entity is in a relative direction to the point
			Triple.Direction relativedir;
			int dist = Triple.HandleDistance(ent.position.volume.location, point, out relativedir);
			if (dist < 0) continue;
			ret[(int) relativedir].Add(ent);
		}

		// Sort each so the entities closest are at [0]
		UnityEngine.Vector3 vp = point.ToVector();
		for (int i = 0; i < ret.Count; i++) {
			List<EntityData> beam = ret[i];
			ret[i] = beam.OrderBy(e => UnityEngine.Vector3.Distance(e.position.volume.location.ToVector(), vp)).ToList();
		}

		return ret;
	}
}
