/*
 * Holds one voxel puzzle level: a sorted list of integer cube positions (points) from which Apply
 * derives the exposed faces and the edges between touching faces. It also holds per-face tile
 * indices, camera hints, fog and music settings, and entity records kept in an all-entities list
 * that is split into static and dynamic lists. Geometry edits change points and then call Apply,
 * and queries such as Move, GetEdge, HasFace and GetFacesOfIndex read the cached faces and edges,
 * so points must stay sorted and Apply must follow every change. Save writes the dynamic data and
 * then the static data into one element, and Load reads them back in the reverse order.
 * CheckComplete tests the win conditions against the entity lists and calls Voxel.DoWin when they
 * all hold.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Utility;

using System.Collections.Generic;

/// <summary>
/// Fields marked NonSerialized hold runtime state (canvas manager, completion flags, camera config)
/// and are skipped by .NET serialization; OnDeserializedMethod calls Apply after the fields are
/// restored.
/// </summary>
[Serializable]
public class Level {
	// a level consist of a set of cubes of the same size
	// and which are "light" so cannot pile 
	// points is a sorted list of cube positions.

	int segments;
	/// <summary>
	/// HasPoint and PointIndex use BinarySearch on this list, and GenerateFaces scans it by x
	/// groups, so it must stay sorted; additions go through AddOrdered.
	/// </summary>
	List<Triple> points;
	/// <summary>
	/// Maps a cube to an array of six tile indices indexed by (int)face side; a cube with no entry
	/// reads as tile 0 on every side.
	/// </summary>
	Dictionary<Triple, int[]> facetiles;
	/// <summary>
	/// Stays null when a loaded level has no camerahints element; SaveStatic writes nothing for it
	/// then.
	/// </summary>
	public Dictionary<Face, List<Vector3>> camerahints;
	/// <summary>
	/// True when any face tile equals 1; SetFaceTile keeps it current through CalcNeedsPainting,
	/// and loading reads the saved value.
	/// </summary>
	bool needspainting;

	/// <summary>
	/// AddEntity puts every entity here and also in exactly one of the two lists below, chosen by
	/// Entity.IsStatic.
	/// </summary>
	List<EntityData>entities;
	List<EntityData>static_entities;
	List<EntityData>dynamic_entities;

	/// <summary>
	/// Used only by LoadStaticData. The entity lists are left unset here: LoadStaticData fills
	/// entities and static_entities, and LoadDynamicData creates dynamic_entities, so both must run
	/// before the instance is used.
	/// </summary>
	private Level(int _segments, string _musicname, List<Triple> _points, Dictionary<Triple, int[]> _facetiles,
	             CameraConfig _cameraconfig,
	             Dictionary<Face, List<Vector3>> _camerahints,
	             float _fogdensity,
	             float _pcfogdensity,
	             bool _needspainting){
		segments = _segments;
		musicname = _musicname;
		points = _points;
		facetiles = _facetiles;
		cameraconfig = _cameraconfig;
		camerahints = _camerahints;
		fogdensity = _fogdensity;
		pcfogdensity = _pcfogdensity;
		needspainting = _needspainting;

		canvasManager = new CanvasManager (this);
	}

	/// <summary>
	/// Builds a level of one cube at the origin, with a Player on that cube's Up face when
	/// spawnplayer is true. The fog default here is 0.051, while a loaded level with no fogdensity
	/// element gets 0.05.
	/// </summary>
	public Level(bool spawnplayer) {
		cameraconfig = new CameraConfig ();
		canvasManager = new CanvasManager (this);
		points = new List<Triple>();
		facetiles = new Dictionary<Triple, int[]>();
		points.Add (Triple.zero);
		needspainting = false;
		entities = new List<EntityData>();
		static_entities = new List<EntityData>();
		dynamic_entities = new List<EntityData>();
		fogdensity = 0.051f;
		if (spawnplayer)
		{
			AddEntity (new EntityData( EntityData.State.positioned,
			                          typeof(Player),
			                          new Position (new Face (new Triple (0, 0, 0), Triple.Direction.Up))));
		}
		// Faces and edges are cached, so they must be built once points holds its first cube.
		Apply ();
	}

	public Level() : this(true) {}

	public void EntityInfoDump(){
	}

	/// <summary>
	/// Returns one more than the largest ID held by any entity, or 1 when none has an ID; for IDs 3
	/// and 7 it returns 8. If the entity with the highest ID is removed, that ID is handed out
	/// again.
	/// </summary>
	public int GenerateID(){
		int max = 0;
		foreach (EntityData e in entities) {
			if (e.HasID()){
				max = Math.Max(e.GetID(), max);
			}
		}
		return max + 1;
	}

	/// <summary>
	/// Linear scan in entity order; when nothing matches it logs an error and returns null.
	/// </summary>
	public EntityData GetEntityWithID(int id){
		foreach (EntityData e in entities) {
			if (e.GetID() == id)
				return e;
		}
		Debug.LogError ("entity with id " + id + " not found.");
		return null;
	}
	/// <summary>
	/// Clears all three lists together so the static/dynamic split stays consistent with entities.
	/// </summary>
	public void DestroyEntities() {
		entities.Clear ();
		static_entities.Clear ();
		dynamic_entities.Clear ();
	}

	/// <summary>
	/// A cube without a tile array reports 0, so 0 acts as the default tile for every face.
	/// </summary>
	public int GetFaceTile(Face f){
		if (!facetiles.ContainsKey (f.parent))
			return 0;

		int[] ts = facetiles [f.parent];
		return ts [(int)f.side];
	}

	/// <summary>
	/// Allocates the six-slot array the first time a cube is painted. CalcNeedsPainting then
	/// rescans every tile array, so the cost grows with the number of painted cubes.
	/// </summary>
	public void SetFaceTile(Face f, int tileindex){
		if (!facetiles.ContainsKey(f.parent)){
			facetiles[f.parent] = new int[6];
		}
		facetiles [f.parent] [(int)f.side] = tileindex;
		CalcNeedsPainting ();
	}

	/// <summary>
	/// Created in both constructors with a back-reference to this level.
	/// </summary>
	[NonSerialized]
	public CanvasManager canvasManager;
	[NonSerialized]
	public bool frozen; // instantiate at real size from all of the prefabs

	/// <summary>
	/// Set only by CheckComplete; LoadDynamicData resets it and failed to false.
	/// </summary>
	public bool Complete { get { return complete; } }
	[NonSerialized]
	public bool complete;

	[NonSerialized]
	public bool failed;

	/// <summary>
	/// Both fog values are written by SaveStatic as text and parsed back in LoadStaticData; a
	/// missing pcfogdensity loads as 0.
	/// </summary>
	public float fogdensity;
	public float pcfogdensity;


	/// <summary>
	/// Not kept by .NET serialization but saved to XML by SaveDynamic and loaded by both load
	/// steps.
	/// </summary>
	[NonSerialized]
	public CameraConfig cameraconfig;

	public string musicname;

	/// <summary>
	/// Returns at once if complete or failed is already set, so a finished level is not rechecked
	/// until LoadDynamicData clears them. The method starts by assuming success and clears complete
	/// on each failing condition. In the in-game editor branch every face must be covered.
	/// Otherwise balls, canvas painting, exits and wish tiles are checked in turn, and some
	/// failures return before the later checks run.
	/// </summary>
	public void CheckComplete()
	{
		if (complete || failed)
			return;

		// check puzzle goal
		complete = true;

		// When there is no player this branch leaves complete true and goes straight to DoWin.
		if (Voxel.IsInGameEditor ()) {
			// check BallSlots
			EntityData playerentdat = GetPlayer ();
			if (playerentdat != null) {
				// Here every face of the level is checked, not only wish tiles: each needs an
				// insulating entity in the volume in front of it or sitting on it.
				List<Face> faces = GetFaces ();
				foreach (Face f in faces) {
					bool wishishere = false;
					List<EntityData> entsonvol = GetEntsSittingInVolume (f.NormalVolume ());
					entsonvol.AddRange (GetEntsSittingOnFace (f));
					foreach (EntityData e in entsonvol) {
						if (Entity.Insulates (e.type)) {
							wishishere = true;
							break;
						}
					}
					if (!wishishere) {
						complete = false;
						break;
					}
				}
			}
			// Both branches do the same thing: they find the GameObject named "Voxel" and call
			// DoWin on its Voxel component.
			if (complete && !VoxelEditor.editmode) {
				GameObject voxel = GameObject.Find ("Voxel");
				Voxel voxscript = voxel.GetComponent<Voxel>();
				voxscript.DoWin();
			} else if (complete) {  //open level from leveleditor, disable all inputs, and poll for exit key
				GameObject voxel = GameObject.Find ("Voxel");
				Voxel voxscript = voxel.GetComponent<Voxel>();
				voxscript.DoWin();
			}
		} else {
			// yeillich spagetti hell ... but efficient

			List<EntityData> playerents = GetEntsOfType(typeof(Player));
			// This branch expects at least one Player entity with a live entity and controller;
			// the first one found is used for every check below.
			Player player = (Player)playerents [0].entity.controller;

			List<EntityData> whales = GetEntsOfType(typeof(Whale));
			// Any whale still present fails the level and skips every later check.
			if (whales.Count > 0)
			{
				complete = false; // whales must ride pendant and to face
				return;
			}

			// check to see that balls are in there slots
			List<EntityData> balls = GetEntsOfType(typeof(Ball));
			if (balls.Count > 0)
			{
				List<EntityData> ballslots = GetEntsOfType(typeof(BallSlot));
				// A slot is not used up by a match, so one slot can satisfy several balls whose
				// positions overlap it.
				foreach(EntityData ball in balls)
				{
					bool inslot = false;
					foreach (EntityData slot in ballslots)
					{
						if (slot.position.Overlaps(ball.position)){
							inslot = true;
							break;
						}
					}
					if (!inslot)
					{
						complete = false;
						return; // not all of the balls are in there slots.
					}
				}
			}


			// check that painting is correct (skip if painting is not shown)
			if (canvasManager.CanvasPlaced())
			{
				// The player may not stand on a face the canvas occupies.
				if (canvasManager.CanvasOccupies(player.Parent.data.position.face)){
					complete = false;
				}
				else{
					// check that painting is here (any edge)
					Paper shape;
					// When the canvas manager yields no shape, the level cannot complete.
					if (canvasManager.GetShape(out shape))
					{
						Face playerface = player.Parent.data.position.face;
						// For each edge direction, the face on the neighbouring cube with the same
						// side is tested. This is a flat step that does not follow creases. At
						// least one such neighbour must hold the canvas, or aroundok stays false.
						Triple.Direction[] directions = playerface.EdgeDirections();
						bool aroundok = false;
						foreach (Triple.Direction dir in directions)
						{
							Face pf2 = player.Parent.data.position.face;
							Triple pp = pf2.parent;
							Triple np = pp.Move(dir);
							Triple.Direction ns = player.Parent.data.position.face.side;
							Face nf = new Face(np, ns);
							if (canvasManager.CanvasOccupies(nf)) // ok
							{
								aroundok = true;
								Paper pp1 = player.Parent.data.paper;
								string cc = string.Empty;

								// Black and Green clear complete and skip the mask comparison, so
								// only White reaches the switch below. With White, every player
								// sheet cell must differ from the matching shape cell.
								PaintBucketColorAttribute.PaintColor ballcolor = player.UpFacingColor();
								if (ballcolor == PaintBucketColorAttribute.PaintColor.Black ||
								    ballcolor == PaintBucketColorAttribute.PaintColor.Green)
								{ //not supported
									complete = false;
									continue;
								}

								// check overlaping paintings
								for (int i = 0; i < pp1.papermask.GetLength(0); i++)
								{
									for (int j = 0, j_max = pp1.papermask.GetLength(1); j < j_max; j++)
									{
										Pair<int> shcoords = Player.GridCoordToSheetCoord(player.Parent.data.position.face,
										                                                  new Pair<int>(j_max - 1 - j, i),
										                                                  player.Parent.data);
										cc += i + "," + j + " : " + pp1.papermask[shcoords.x, shcoords.y] + " - " + shape.papermask[i, j]; 

										// check black and white are the same
										switch(ballcolor){
										case PaintBucketColorAttribute.PaintColor.Black:
											if (pp1.papermask[shcoords.x, shcoords.y] != shape.papermask[i, j])
											{
												complete = false;
											}
											break;
										case PaintBucketColorAttribute.PaintColor.White:
											if (pp1.papermask[shcoords.x, shcoords.y] == shape.papermask[i, j])
											{
												complete = false;
											}
											break;
										}
									}
								}
							}
						}
						if (!aroundok){
							complete = false;
						}
					}
					else
					{
						complete = false;
					}
				}
			}
			
			// seek exit
			List<EntityData> exits = GetEntsOfType (typeof(Exit));
			// Every Exit is compared with the single face the player stands on, so the level can
			// only complete when all exits share that face.
			foreach (EntityData e in exits) {
				if (!e.position.face.Equals (player.Parent.data.position.face)) {
					complete = false;
					break;
				}
			}
			List<EntityData> smexits = GetEntsOfType (typeof(ExitSm));
			// A small exit must be on the player's face, and the player's paper mask must be true
			// at the sheet cell that matches the exit's grid coordinate.
			if (smexits.Count > 0) {
				foreach (EntityData e in smexits) {
					if (!e.position.face.Equals (player.Parent.data.position.face)) {
						complete = false;
						break;
					}
					Pair<int> sheetcoord = Player.GridCoordToSheetCoord (e.position.face, e.position.coord, player.Parent.data);
					if (!player.Parent.data.paper.papermask [sheetcoord.x, sheetcoord.y]) {
						complete = false;
						break;
					}
				}
			}


			// check i need painting
			if (needspainting)
			{
				List<Face> paintingfaces = GetFacesOfIndex(1); // 1 is wish tile
				foreach(Face f in paintingfaces)
				{
					bool wishishere = false;
					// As in the editor check, a wish face is covered by an insulating entity
					// either in the volume in front of the face or sitting on the face.
					List<EntityData> entsonvol = GetEntsSittingInVolume(f.NormalVolume());
					entsonvol.AddRange(GetEntsSittingOnFace(f));
					foreach(EntityData e in entsonvol){
						if (Entity.Insulates(e.type)){
							wishishere = true;
							break;
						}
					}
					if (!wishishere)
					{
						complete = false;
						break;
					}
				}
			}
			// In edit mode complete stays true without a win call, and the early return at the top
			// then stops further checks.
			if (complete && !VoxelEditor.editmode)
			{
				GameObject voxel = GameObject.Find ("Voxel");
				Voxel voxscript = voxel.GetComponent<Voxel>();
				voxscript.DoWin();
			}
		}
	}

	/// <summary>
	/// Stops at the first tile equal to 1; with no tiles at all, needspainting becomes false.
	/// </summary>
	void CalcNeedsPainting(){
		foreach(int[] arr in facetiles.Values){
			foreach (int i in arr){
				if (i == 1) {
					needspainting = true;
					return;
				}
			}
		}
		needspainting = false;
	}

	/// <summary>
	/// Appends the static part of the level under result, starting with the renderer's current
	/// segments value, which also overwrites the stored field. Children are written in the order
	/// segments, music, needspainting, fog, points, facetiles, camerahints, static_entities.
	/// </summary>
	public void SaveStatic(XmlDocument xmlDoc, XmlElement result)
	{
		// save voxel renderer grid size
		segments = VoxelRenderer.segments;
		XmlElement numrenderEle = xmlDoc.CreateElement ("segments");
		numrenderEle.InnerText = segments.ToString ();
		result.AppendChild (numrenderEle);

		// save music
		XmlElement musicEle = xmlDoc.CreateElement ("music");
		musicEle.InnerText = musicname;
		result.AppendChild (musicEle);

		// save needs painting
		XmlElement paintingEle = xmlDoc.CreateElement ("needspainting");
		paintingEle.InnerText = needspainting.ToString ();
		result.AppendChild (paintingEle);

		// save fog
		XmlElement fogEle = xmlDoc.CreateElement ("fogdensity");
		fogEle.InnerText = fogdensity.ToString ();
		result.AppendChild (fogEle);

		XmlElement pcfogEle = xmlDoc.CreateElement ("pcfogdensity");
		pcfogEle.InnerText = pcfogdensity.ToString ();
		result.AppendChild (pcfogEle);

		// save points arround which level is formed
		XmlElement pointsEle = xmlDoc.CreateElement ("points");
		foreach (Triple t in points) {
			pointsEle.AppendChild (t.Save(xmlDoc));
		}
		result.AppendChild (pointsEle);

		// save faceindex pairs
		XmlElement facedataEle = xmlDoc.CreateElement ("facetiles");
		// trim reference to pointindex.. recreate by looking at each point.
		foreach (Triple pt in facetiles.Keys) {
			// Tiles refer to cubes by their index in the sorted points list written just above, so
			// loading must read points before facetiles. Tiles of a cube no longer in points are
			// dropped. All six slots are written, zeros included: a cube at index 2 with tiles
			// [0,1,0,0,0,0] gives six tiledat elements with pointindex 2 and faceindex 0 to 5.
			int tpointindex = points.BinarySearch(pt);
			if (tpointindex < 0)
				continue;
			int[] tiles = facetiles[pt];
			for(int i = 0; i < tiles.Length; i++){
				int tileindex = tiles[i];
				XmlNode tiledatEle = xmlDoc.CreateElement("tiledat");
				XmlNode pointindexEle = xmlDoc.CreateElement("pointindex");
				pointindexEle.InnerText = tpointindex.ToString();
				tiledatEle.AppendChild(pointindexEle);
				XmlNode faceindexEle = xmlDoc.CreateElement("faceindex");
				faceindexEle.InnerText = i.ToString();
				tiledatEle.AppendChild(faceindexEle);
				XmlNode tileindexEle = xmlDoc.CreateElement("tileindex");
				tileindexEle.InnerText = tileindex.ToString();
				tiledatEle.AppendChild (tileindexEle);
				facedataEle.AppendChild(tiledatEle);
			}
		}
		result.AppendChild (facedataEle);

		// save camera hints
		if (camerahints != null) {
			XmlElement camerahintAttrEle = xmlDoc.CreateElement ("camerahints");
			// Only hints whose face still exists in _faces are kept. Each vector becomes its own
			// hintpoint element that repeats the face.
			foreach (Face f in camerahints.Keys){
				int findex = _faces.BinarySearch(f);
				if (findex < 0){
					continue;
				}
				List<Vector3> vects = camerahints[f];
				foreach(Vector3 pt in vects){
					XmlNode hintpointEle = xmlDoc.CreateElement("hintpoint");
					XmlNode faceidxEle = f.Save (xmlDoc, "face");
					hintpointEle.AppendChild(faceidxEle);
					XmlNode ptEle = pt.Save (xmlDoc, "point");
					hintpointEle.AppendChild (ptEle);
					camerahintAttrEle.AppendChild(hintpointEle);
				}
			}
			result.AppendChild(camerahintAttrEle);
		}

		// save each static entity
		XmlElement staticEle = xmlDoc.CreateElement ("static_entities");
		foreach (EntityData p in static_entities) {
			staticEle.AppendChild (p.Save (xmlDoc));
		}
		result.AppendChild (staticEle);
	}

	// camera configuration
	public XmlElement SaveDynamic(XmlDocument xmlDoc)
	{
		// The root element is named after the runtime type of this object, and it receives the
		// camera config, frozen flag, the static ResounderCoordinator.time and the dynamic
		// entities. Save then appends the static data into the same element.
		XmlElement result = xmlDoc.CreateElement (this.GetType().Name);

		// save camera configuration
		XmlElement cameraattrEle = cameraconfig.Save(xmlDoc);
		result.AppendChild (cameraattrEle);

		// store frozen property
		XmlElement frozenEle = xmlDoc.CreateElement ("frozen");
		frozenEle.InnerText = frozen.ToString ();
		result.AppendChild (frozenEle);

		// store resounder timer
		XmlElement resoundEle = xmlDoc.CreateElement ("resoundertimer");
		resoundEle.InnerText = ResounderCoordinator.time.ToString ();
		result.AppendChild (resoundEle);

		// save each dynamic entity
		XmlElement entitiesEle = xmlDoc.CreateElement ("entities");
		foreach (EntityData p in dynamic_entities) {
			entitiesEle.AppendChild(p.Save(xmlDoc));
		}
		result.AppendChild (entitiesEle);
		return result;
	}

	/// <summary>
	/// SaveDynamic creates the root, and the static children are appended to it, so one element
	/// holds the whole level.
	/// </summary>
	public XmlElement Save(XmlDocument xmlDoc)
	{
		XmlElement static_data = SaveDynamic (xmlDoc);
		SaveStatic (xmlDoc, static_data);

		return static_data;
	}

	/// <summary>
	/// GetElementsByTagName searches all descendants, so any nested element named segments also
	/// counts as static data.
	/// </summary>
	public static bool ContainsStaticData(XmlElement levelData)
	{
		return levelData.GetElementsByTagName ("segments").Count > 0;
	}

	/// <summary>
	/// Builds a Level from the static elements. As a side effect it sets the global
	/// VoxelRenderer.segments. Missing optional elements get defaults: empty music, needspainting
	/// false, fog 0.05, pcfog 0 and a new CameraConfig. The points element is required.
	/// LoadDynamicData later reads CameraConfig again and replaces the value read here.
	/// </summary>
	static Level LoadStaticData(XmlElement node, bool loadCameraPosition)
	{
		int numrender = Int32.Parse (node.GetElementsByTagName ("segments") [0].InnerText);
		VoxelRenderer.segments = numrender;

		string musicname;
		XmlNodeList assetList = node.GetElementsByTagName ("music");
		if (assetList.Count > 0) {
			musicname = assetList [0].InnerText;
		} else {
			musicname = string.Empty;
		}

		bool needspainting;
		XmlNodeList paintingList = node.GetElementsByTagName("needspainting");
		if (paintingList.Count > 0) {
			needspainting = Boolean.Parse (paintingList [0].InnerText);
		} else {
			needspainting = false;
		}

		float fogdensity;
		XmlNodeList fogEle = node.GetElementsByTagName ("fogdensity");
		if (fogEle.Count > 0) {
			fogdensity = float.Parse (fogEle [0].InnerText);
		} else {
			fogdensity = .05f;
		}

		float pcfogdensity;
		XmlNodeList pcfogEle = node.GetElementsByTagName ("pcfogdensity");
		if (pcfogEle.Count > 0) {
			pcfogdensity = float.Parse (pcfogEle [0].InnerText);
		} else {
			pcfogdensity = 0;
		}

		// camera configuration
		CameraConfig cameraconfig;
		XmlNodeList cameraConfigNodeList = node.GetElementsByTagName (typeof(CameraConfig).Name);
		if (cameraConfigNodeList.Count > 0) {
			cameraconfig = CameraConfig.Load ((XmlElement)cameraConfigNodeList [0], loadCameraPosition);
		} else {
			cameraconfig = new CameraConfig ();
		}

		// read voxel configuration
		List<Triple> points = new List<Triple> ();
		// Points are read in their saved order, which keeps them sorted and lets the pointindex
		// values below refer to the right cubes.
		XmlElement points_node = (XmlElement)node.GetElementsByTagName ("points").Item (0);
		foreach (XmlNode pt  in points_node.ChildNodes) {
			points.Add(Triple.Load((XmlElement)pt));
		}

		Dictionary<Triple, int[]> facetiles = new Dictionary<Triple, int[]>();
		XmlNodeList facedataList = node.GetElementsByTagName ("facetiles");
		if (facedataList.Count > 0) {
			foreach(XmlElement faceElement in ((XmlElement)facedataList[0]).ChildNodes) {
				// Each tiledat sets one slot; the tile array is created the first time its cube
				// appears.
				int pointindex = Int32.Parse(faceElement.GetElementsByTagName("pointindex")[0].InnerText);
				if (pointindex < 0)
					continue;
				int faceindex = Int32.Parse(faceElement.GetElementsByTagName("faceindex")[0].InnerText);
				int tileindex = Int32.Parse(faceElement.GetElementsByTagName("tileindex")[0].InnerText);
				Triple pt = points[pointindex];
				if (!facetiles.ContainsKey(pt)){
					facetiles[pt] = new int[6];
				}
				facetiles[pt][faceindex] = tileindex;
			}
		}
			
		// go through camera hints
		Dictionary<Face, List<Vector3>> camerahints = null;
		// Hints are grouped by face, with each hintpoint adding one vector to its face's list.
		XmlNodeList camerahintsList = node.GetElementsByTagName ("camerahints");
		if (camerahintsList.Count > 0) {
			camerahints = new Dictionary<Face, List<Vector3>>();
			foreach(XmlElement hintele in camerahintsList[0].ChildNodes){
				Face f = Face.Load ((XmlElement)hintele.GetElementsByTagName("face")[0]);
				Vector3 v = MyExtensions.LoadVect((XmlElement)hintele.GetElementsByTagName("point")[0]);
				if (!camerahints.ContainsKey(f)){
					camerahints[f] = new List<Vector3>();
				}
				camerahints[f].Add(v);
			}
		}

		Level result = new Level (numrender, musicname,
		                          points,
		                          facetiles,
		                          cameraconfig,
		                          camerahints,
		                          fogdensity,
		                          pcfogdensity,
		                          needspainting);

		// frozen is read here too, for the static entities below
		XmlNodeList frozenList = node.GetElementsByTagName ("frozen");
		// Defaults to false when the element is absent.
		result.frozen = frozenList.Count > 0 && Boolean.Parse (frozenList [0].InnerText);

		// read entity configuration
		result.entities = new List<EntityData> ();
		// Entities of obsolete types are skipped. The others are added to entities and
		// static_entities directly, without the Entity.IsStatic test used by AddEntity.
		result.static_entities = new List<EntityData> ();
		XmlElement static_entitiesEle = (XmlElement)node.GetElementsByTagName ("static_entities").Item (0);
		if (static_entitiesEle != null) {
			foreach (XmlNode childnode in static_entitiesEle.ChildNodes)
			{
				EntityData p = EntityData.Load((XmlElement)childnode);
				if (Entity.IsObsolete (p.type))
					continue;
				result.entities.Add (p);
				result.static_entities.Add (p);
				// In a frozen level, a volume-located entity removes the cube at its location. No
				// Apply happens here; LoadDynamicData's final Apply rebuilds faces and edges.
				if (result.frozen && p.position.location == Position.Location.volume)
				{
					result.TryRemovePointNoApply(p.position.volume.location);
				}

			}
		}

		return result;
	}

	/// <summary>
	/// Apply rebuilds faces and edges from the new list, and HasPoint and GenerateFaces expect it
	/// to be sorted.
	/// </summary>
	public void SetPoints(List<Triple> _points){
		points = _points.ShallowClone();
		Apply();
	}

	/// <summary>
	/// Resets the completion flags and then reads the camera config, frozen flag and resounder
	/// timer, using defaults when elements are absent. Existing static entities are kept, and
	/// dynamic ones are replaced by those in the entities element, which must be present. Apply
	/// runs last so that cubes removed for frozen entities are reflected in faces and edges.
	/// </summary>
	public static void LoadDynamicData (XmlElement node, Level level, bool loadCameraPosition)
	{
		level.complete = false;
		level.failed = false;
		// camera configuration
		XmlNodeList cameraConfigNodeList = node.GetElementsByTagName (typeof(CameraConfig).Name);
		if (cameraConfigNodeList.Count > 0) {
			level.cameraconfig = CameraConfig.Load ((XmlElement)cameraConfigNodeList [0], loadCameraPosition);
		} else {
			level.cameraconfig = new CameraConfig ();
		}

		XmlNodeList frozenList = node.GetElementsByTagName ("frozen");
		if (frozenList.Count > 0) {
			level.frozen = Boolean.Parse (frozenList [0].InnerText);
		} else {
			level.frozen = false;
		}


		XmlNodeList resoundList = node.GetElementsByTagName ("resoundertimer");
		if (resoundList.Count > 0) {
			ResounderCoordinator.time = float.Parse (resoundList [0].InnerText);
		} else {
			ResounderCoordinator.time = 0;
		}

		// read entity configuration
		if (level.entities == null) {
			level.entities = new List<EntityData> ();
		}
		else {
			// Drops dynamic entries left from an earlier state, so reloading does not duplicate
			// them. static_entities is not touched.
			level.entities = level.entities.Where((e)=>Entity.IsStatic(e.type)).ToList();
		}
		// AddEntity sorts each loaded entity into static or dynamic by Entity.IsStatic.
		level.dynamic_entities = new List<EntityData> ();
		XmlElement entitiesEle = (XmlElement)node.GetElementsByTagName ("entities").Item (0);
		foreach (XmlNode childnode in entitiesEle.ChildNodes) {
			EntityData p = EntityData.Load ((XmlElement)childnode);
			if (Entity.IsObsolete (p.type))
				continue;
			level.AddEntity (p);

			if (level.frozen && p.position.location == Position.Location.volume)
			{
				level.TryRemovePointNoApply (p.position.volume.location);
			}

		}
		level.Apply ();
	}

	/// <summary>
	/// Static data must load first, because the dynamic step needs the entity lists and points it
	/// creates.
	/// </summary>
	public static Level Load(XmlElement node, bool setCameraPosition){
		Level result = LoadStaticData (node, setCameraPosition);
		LoadDynamicData (node, result, setCameraPosition);
		return result;
	}

	/// <summary>
	/// Logs when p is not in entities but still removes it from both sub-lists.
	/// </summary>
	public void RemoveEntity(EntityData p){
		if (!entities.Remove (p)){
			Debug.LogError("entity data not found to remove " +p.position.ToString());
		}
		dynamic_entities.Remove (p);
		static_entities.Remove (p);
	}
	/// <summary>
	/// Ignores a cube that is not present. The caller must call Apply afterwards for faces and
	/// edges to match.
	/// </summary>
	void TryRemovePointNoApply(Triple t){
		// called when entity data is loaded and is put into the world.
		int i = PointIndex (t);
		if (i >= 0) {
			points.RemoveRange (i, 1);
		}
	}

	/// <summary>
	/// Returns a new list each time: all entities when both flags are set, the static list when
	/// only staticents is set, and otherwise the dynamic list, including when both flags are false.
	/// </summary>
	public List<EntityData> GetEntitiesListCopy_Slow (bool staticents, bool dynamicents)
	{
		if (staticents && dynamicents)
			return new List<EntityData>(entities);
		if (staticents)
			return new List<EntityData>(static_entities);
		return new List<EntityData>(dynamic_entities);
	}

	public void OnVolumeModified(){ OnVolumeModified(false, false); }
	/// <summary>
	/// Iterating from the end keeps the loop valid if a callback removes the current entity.
	/// Entities with no live entity object are skipped.
	/// </summary>
	public void OnVolumeModified(bool pendingfreeze, bool strong){
		for (int index = entities.Count - 1; index >= 0; index--){
			EntityData p = entities [index];
			if (Entity.UpdateOnModifyVoxels (p.type))
				if (p.entity) p.entity.controller.OnVolumeModified(pendingfreeze, strong);
		}
	}

	/// <summary>
	/// This is the only place where entities are split by Entity.IsStatic.
	/// </summary>
	public void AddEntity(EntityData p){
		entities.Add (p);
		if (Entity.IsStatic (p.type))
			static_entities.Add (p);
		else {
			dynamic_entities.Add(p);
		}
	}


	/// <summary>
	/// Returns the first entity whose position equals p, in list order, or null.
	/// </summary>
	public EntityData GetEntAtExact(Position p){
		foreach (EntityData pp in entities) {
			if (pp.position.Equals(p))
				return pp;
		}
		return null;
	}



	/// <summary>
	/// Finds the cube corner reached by adding half an edge size along each of the three directions
	/// to the cube's scaled centre. If the direction vectors sum to (1,1,1), cube (1,0,0) with edge
	/// size 2 gives corner (3,1,1). Edges with either endpoint within 0.01 of that corner are
	/// returned.
	/// </summary>
	public List<Edge> GetEdgesAroundCorner(Triple p, Triple.Direction dx, Triple.Direction dy, Triple.Direction dz)
	{
		List<Edge> result = new List<Edge> ();

		Vector3 pos = p.ToVector () * VoxelRenderer.edgesize
						+ (dx.ToVector () + dy.ToVector () + dz.ToVector ()) * (VoxelRenderer.edgesize / 2);
		List<Edge> edges = GetEdges ();
		foreach (Edge e in edges) {
			Pair<Vector3> ep = e.EndPoints(VoxelRenderer.edgesize);
			if (Vector3.Distance(pos,ep.x) < .01f || Vector3.Distance(pos,ep.y) < .01f)
				result.Add(e);
		}
		return result;
	}

	/// <summary>
	/// First checks for a cube one step along edgedir from f.NormalVolume(), which gives 1.
	/// Otherwise it checks for a cube beside f.parent, which gives 0. It returns -1 when neither
	/// cube exists.
	/// </summary>
	public int GetEdgeCurve(Face f, Triple.Direction edgedir)
	{
		int result = -1; // no curve
		if (HasPoint (f.NormalVolume () + edgedir.ToTriple ()))
			result = 1;
		else if (HasPoint (f.parent + edgedir.ToTriple ()))
			result = 0;
		return result;
	}

	/// <summary>
	/// Walks around a corner: step along dx with Move, carry both directions onto the new face's
	/// side, then rotate them so the next step turns, recording each edge crossed. The loop stops
	/// only when the walk returns to f.
	/// </summary>
	public List<Edge> GetEdgesAroundCorner(Face f, Triple.Direction dx, Triple.Direction dy)
	{
		List<Edge> result = new List<Edge> ();
		Face current = f;
		while (true) {
			Face temp = current;
			current = Move (current, dx);
			dx = dx.ParallelTransport(temp.side, current.side);
			dy = dy.ParallelTransport(temp.side, current.side);
			Triple.Direction ttemp = dx;
			dx = dy;
			dy = ttemp.Invert();
			result.Add(new Edge(temp, current));
			if (current.Equals(f))
				break;
		}
		return result;
	}

	/// <summary>
	/// Scans every edge of the level and keeps those that have f as either parent.
	/// </summary>
	public List<Edge> GetEdgesAround(Face f)
	{
		List<Edge> result = new List<Edge> ();
		foreach (var e in GetEdges())
		{
			if (e.parents.x.Equals(f) || e.parents.y.Equals(f))
				result.Add(e);
		}
		return result;
	}
	/// <summary>
	/// An entity is listed once for each edge around f that it sits on.
	/// </summary>
	public List<EntityData> GetEntsOnEdgesAround(Face f){
		List<EntityData> result = new List<EntityData>();
		foreach (Edge e in GetEdgesAround(f))
		{
			result.AddRange(GetEntsAtFacesAround(e));
		}
		return result;
	}

	/// <summary>
	/// Counts each entity's sleep down toward zero; GetFaceForce ignores entities whose sleep is
	/// not zero.
	/// </summary>
	public void WakeCycle(){
		foreach (EntityData p in entities) {
			if (p.sleep > 0)
				--p.sleep;
		}
	}

	/// <summary>
	/// Linear search, unlike HasFace; logs and returns -1 when the face is missing.
	/// </summary>
	public int GetFaceIndex(Face f){
		for (int i = 0; i < _faces.Count; i++){
			if( f.Equals(_faces[i])){
				return i;
			}
		}
		Debug.LogError("face not found!");
		return -1;
	}

	/// <summary>
	/// Gathers awake entities on the edges around f. It returns true only if every awake one sits
	/// on the same edge, which is then given in forcetowards with those entities in forcers. Two
	/// awake entities on edge A give true; one on A and one on B give false. With no awake entity
	/// it returns false and forcetowards is a default Edge.
	/// </summary>
	public bool GetFaceForce(Face f, out Edge forcetowards, out List<EntityData> forcers){
		forcers = new List<EntityData> ();

		List<EntityData> ents = GetEntsOnEdgesAround(f);

		forcetowards = new Edge();

		if (ents.Count == 0)
			return false;
		bool result = false;

		foreach(EntityData ent in ents){
			if (ent.sleep == 0) {
				if (result) {
					// determine the force anyway, 
					Edge ef = ent.position.edge;
					if (ef.Equals(forcetowards)){
						forcers.Add(ent);
					}
					else {
						return false;
					}
				}
				else {
					result = true;
					forcetowards = ent.position.edge;
					forcers.Add(ent);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the entities positioned on face f itself; the test is the same as
	/// GetEntsSittingOnFace.
	/// </summary>
	public List<EntityData> GetEntsAtFacesAround(Face f){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities)
		{
			if (p.position.location == Position.Location.face && f.Equals(p.position.face))
				result.Add(p);
		}
		return result;
	}

	/// <summary>
	/// Returns the first Player in list order, or null.
	/// </summary>
	public EntityData GetPlayer(){
		List<EntityData> list =  GetEntsOfType (typeof(Player));
		if (list.Count == 0)
			return null;
		return list [0];
	}


	/// <summary>
	/// Compares Type objects exactly, so subclasses of type do not match.
	/// </summary>
	public List<EntityData> GetEntsOfType(Type type){
		List<EntityData> result = new List<EntityData>();
		foreach (EntityData p in entities){
			if (p.type == type){
				result.Add(p);
			}
		}
		return result;
	}

	public bool HasEntsOfType(Type type){
		foreach (EntityData p in entities){
			if (p.type == type){
				return true;
			}
		}
		return false;
	}

	public bool HasEntsOfTypeSittingOnFace(Type type, Face f){
		return GetEntsSittingOnFaceOfType (f, type).Count > 0;
	}

	public bool HasEntsOfTypesPositionedInVol(Type type, Triple t){
		return GetEntsSittingInVolume(t, type).Count > 0;
	}


	/// <summary>
	/// Selects entities whose type carries attribute T, as reported by AttributeHelper.
	/// </summary>
	public List<EntityData> GetEntsOfAttribute<T>()where T : Attribute
	{
		List<EntityData> result = new List<EntityData>();
		foreach (EntityData p in entities){
			if (AttributeHelper<T>.Has(p.type)){
				result.Add(p);
			}
		}
		return result;
	}


	/// <summary>
	/// For a cube, returns its exposed sides, those with no neighbouring cube. For empty space, it
	/// returns the faces of neighbouring cubes that point back at t: a cube at t.Move(Up) gives
	/// that cube's face on side Up.Invert().
	/// </summary>
	public List<Face> GetFacesAround(Triple t){
		List<Face> result = new List<Face> ();
		if (HasPoint(t)) {
			for (Triple.Direction i = Triple.Direction.Up; i < Triple.Direction.NUM; i++) {
				if (!HasNeighbour (t, i)) {
					result.Add (t.Face (i));
				}
			}
		}
		else{
			for (Triple.Direction i = Triple.Direction.Up; i < Triple.Direction.NUM; i++) {
				if (HasNeighbour (t, i)) {
					result.Add (t.Move (i).Face (i.Invert ()));
				}
			}
		}
		return result;
	}






	/// <summary>
	/// Each face reached by Move in one of f's edge directions, so the result follows creases.
	/// </summary>
	public List<Face> GetFacesAround(Face f){
		List<Face> result = new List<Face> ();
		Triple.Direction[] dirs = f.EdgeDirections();
		foreach (Triple.Direction d in dirs)
		{
			result.Add(Move(f, d));
		}
		return result;
	}


	/// <summary>
	/// Same test as the face-overload of GetEntsAtFacesAround.
	/// </summary>
	public List<EntityData> GetEntsSittingOnFace(Face f){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities){
			if (p.position.location == Position.Location.face && f.Equals(p.position.face))
				result.Add(p);
		}
		return result;
	}

	public bool HasEntsSittingOnFaceOfType(Face f, Type t){
		return GetEntsSittingOnFaceOfType (f, t).Count > 0;
	}

	public List<EntityData> GetEntsSittingOnFaceOfType(Face f, Type t){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities){
			if (p.position.location == Position.Location.face && f.Equals(p.position.face) && 
			    p.type == t)
				result.Add(p);
		}
		return result;
	}

	public bool HasEntsSittingOnFaceOfTypes(Face f, params Type[] ts){
		return GetEntsSittingOnFaceOfTypes(f, ts).Count > 0;
	}
	

	/// <summary>
	/// Keeps entities on f whose type appears in ts; an empty ts matches nothing.
	/// </summary>
	public List<EntityData> GetEntsSittingOnFaceOfTypes(Face f, params Type[] ts){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities){
			if (p.position.location == Position.Location.face && f.Equals(p.position.face) && 
			    ts.IndexOf(p.type) >= 0)
				result.Add(p);
		}
		return result;
	}



	/// <summary>
	/// A face-located entity counts when its face's normal volume is t and its type fills a whole
	/// volume; a volume-located entity counts when its location is t. CanPushFromTo uses this to
	/// test each cell.
	/// </summary>
	public List<EntityData> GetEntsOverlappingVolume(Triple t){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities){
			if ((p.position.location == Position.Location.face && t.Equals(p.position.face.NormalVolume()) && 
			      Entity.OccupiesWholeVolume(p.type)) ||
				(p.position.location == Position.Location.volume && t.Equals(p.position.volume.location)))
				result.Add(p);
		}
		return result;
	}

	/// <summary>
	/// Combines entities on the faces bordering t with those inside t.
	/// </summary>
	public List<EntityData> GetEntsNearVolume(Triple t){
		List<EntityData> result = new List<EntityData> ();
		result.AddRange (GetEntsAtFacesAround (t));
		result.AddRange (GetEntsSittingInVolume (t));
		return result;
	}

	public List<EntityData> GetEntsAtFacesAround(Triple t){
		List<EntityData> result = new List<EntityData>();
		foreach (Face f in GetFacesAround (t)) {
			result.AddRange(GetEntsAtFacesAround(f));
		}
		return result;
	}


	/// <summary>
	/// True when a BallSlot sits in the volume pos.
	/// </summary>
	public bool IncubatorAt(Triple pos){
		List<EntityData> incubators = GetEntsSittingInVolume (pos, typeof(BallSlot));
		return incubators.Count > 0;
	}


	public List<EntityData> GetEntsSittingInVolume(Triple v){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities){
			if (p.position.location == Position.Location.volume && v.Equals(p.position.volume))
				result.Add(p);
		}
		return result;
	}

	public List<EntityData> GetEntsSittingInVolume(Triple v, Type type){
		List<EntityData> result = new List<EntityData>();
		foreach(EntityData p in entities){
			if (p.position.location == Position.Location.volume && v.Equals(p.position.volume) && p.type == type)
				result.Add(p);
		}
		return result;
	}

	/// <summary>
	/// For each direction index, keeps the smallest non-negative HandleDistance from o to any cube.
	/// Volume-located entities without DontObstructHandleAttribute are also counted. A direction
	/// with no hit stays at 1000.
	/// </summary>
	public int[] HandlebarProjectionAbout(Triple o){ // returns distance from handle to nearest point in each direction, 1000 for none
		int[] result = new int[6];
		int[] lowdists = new int[]{1000,1000,1000,1000,1000,1000};
		foreach (Triple p in points) {
			Triple.Direction dir;
			
			int dist = Triple.HandleDistance(o,p, out dir);
			if (dist >= 0 && dist < lowdists[(int)dir]){
				lowdists[(int)dir] = dist;
			}
		}
		// consider entities that obstruct handlebars
		foreach(EntityData p in entities){
			// Only volume-located entities can block a handle.
			if (p.position.location != Position.Location.volume)
				continue;
			if (AttributeHelper<DontObstructHandleAttribute>.Has(p.type))
				continue;
			Triple.Direction dir;
			int dist = Triple.HandleDistance(o,p.position.volume.location, out dir);
			if (dist >= 0 && dist < lowdists[(int)dir]){
				lowdists[(int)dir] = dist;
			}
		}

		for(int i = 0; i < lowdists.Length; i++){
			result[i] = (lowdists[i] < 1000?lowdists[i]:1000);
		}
		return result;
	}

/// <summary>
/// Face-located entities count only when they sit on f and fill the whole face; any volume-located
/// entity in f's normal volume counts.
/// </summary>
public List<EntityData> GetEntsOverlappingWholeFace(Face f){
	List<EntityData> result = new List<EntityData>();
	foreach(EntityData p in entities){
			if (p.position.location == Position.Location.face){
				if (p.position.face.Equals(f) && Entity.OccupiesWholeFace(p.type))
					result.Add (p);
			} else if (p.position.location == Position.Location.volume){
				if (p.position.volume.Equals(f.NormalVolume())){
					result.Add(p);
				}
			}
	}
	return result;
}
/// <summary>
/// Returns entities positioned on edge e itself; the test is the same as GetEntitiesOn(Edge).
/// </summary>
public List<EntityData> GetEntsAtFacesAround(Edge e){
	List<EntityData> result = new List<EntityData>();
	foreach(EntityData p in entities)
	{
		if (p.position.location == Position.Location.edge && e.Equals(p.position.edge))
			result.Add(p);
	}
	return result;
}

	public bool IsEntAtExactPosition(Position p){
		return GetEntAtExact (p) != null;
	}

	/// <summary>
	/// Returns the first entity whose position overlaps p, in list order, or null.
	/// </summary>
	public EntityData Editor_GetEntOccupying(Position p){
		foreach (EntityData pp in entities) {
			if (pp.position.Overlaps(p))
				return pp;
		}
		return null;
	}

	public List<EntityData> GetEntitiesOn (Face f)
	{
		List<EntityData> result = new List<EntityData> ();
		foreach (EntityData p in entities) {
			if (p.position.location == Position.Location.face) {
				if (p.position.face.Equals(f))
					result.Add(p);
			}
		}
		return result;
	}

	public List<EntityData> GetEntitiesOn (Edge e)
	{
		List<EntityData> result = new List<EntityData> ();
		foreach (EntityData p in entities) {
			if (p.position.location == Position.Location.edge) {
				if (p.position.edge.Equals(e))
					result.Add(p);
			}
		}
		return result;
	}


	public bool HasEdge(Edge edge){
		List<Edge> edges = GetEdges ();
		foreach (Edge e in edges) {
			if (e.Equals(edge))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Binary search, so correct only while points is sorted.
	/// </summary>
	public bool HasPoint(Triple p)
	{
		return points.BinarySearch (p) >= 0;
	}

	/// <summary>
	/// BinarySearch returns a negative value when the cube is absent, and that is reduced to -1
	/// here.
	/// </summary>
	int PointIndex(Triple p)
	{
		int ind = points.BinarySearch (p);
		if (ind >= 0)
			return ind;
		else
			return -1;
	}

	/// <summary>
	/// Binary search on _faces, which GenerateFaces builds with AddOrdered.
	/// </summary>
	public bool HasFace(Face f)
	{
		return _faces.BinarySearch (f) >= 0;
	}

	/// <summary>
	/// Duplicates are ignored; otherwise the cube is inserted in order and the geometry is rebuilt.
	/// </summary>
	public void AddPoint(Triple p)
	{
		if (HasPoint(p))
			return;
		points.AddOrdered (p);
		Apply ();
	}

	/// <summary>
	/// Apply runs once after the whole batch rather than once per cube.
	/// </summary>
	public void AddPoints(List<Triple> ps){
		foreach(Triple t in ps){
			if (!HasPoint(t))
				points.AddOrdered(t);
		}
		Apply ();
	}

	public void AddLineSegment(Face f, int sections)
	{
		List<Triple> genlist = GenerateLineSegment (f, sections);
		foreach (Triple p in genlist) {
			if (!HasPoint(p))
				points.AddOrdered(p);
		}
		Apply ();
	}

	public void RemoveLineSegment(Face f, int sections)
	{
		List<Triple> genlist = GenerateLineSegment (f, sections);
		foreach (Triple p in genlist) {
			TryRemovePointNoApply(p);
		}
		Apply ();
	}

	/// <summary>
	/// Lists |sections| cubes beyond f.parent, stepping along the face normal, or against it when
	/// sections is negative; the parent itself is excluded. With sections 3 on an Up face it gives
	/// parent plus 1, 2 and 3 steps up. With sections -2 the range is -1 to 0, giving two steps
	/// down. With 0 it returns an empty list. The loop bounds only count steps.
	/// </summary>
	List<Triple> GenerateLineSegment(Face f, int sections){
		List<Triple> result = new List<Triple>();
		Triple cur = f.parent;
		Triple norm = f.side.ToTriple ();

		if (sections < 0)
			norm = -norm;

		int s, e;
		if (sections < 0) {
			s = sections + 1;
			e = 0;
		}
		else if (sections > 0) {
			s = 0;
			e = sections - 1;
		} else {
			return result;
		}

		for (int i = s; i <= e; i++) {
			cur = cur + norm;
			result.Add(cur);
		}
		return result;
	}

	/// <summary>
	/// Lists the grid spanned by the face's two tangent directions from 0 to each section count
	/// inclusive, including f.parent. With sections (2,-1), i runs 0..2 and j runs -1..0, giving 6
	/// cubes.
	/// </summary>
	List<Triple> GeneratePlane(Face f, Pair<int> sections){
		List<Triple> result = new List<Triple>();
		Triple cur = f.parent;
		Pair<Triple> tan = f.TangentTriples();
		int min1 = Mathf.Min (0, sections.x), max1 = Mathf.Max (0, sections.x);
		int min2 = Mathf.Min (0, sections.y), max2 = Mathf.Max (0, sections.y);
		for (int i = min1; i <= max1; i++) {
			for (int j = min2; j <= max2; j++) {
				Triple p = cur + i * tan.x + j * tan.y;
				result.Add(p);
			}
		}
		return result;
	}

	public void AddPlane(Face f, Pair<int> sections)
	{
		List<Triple> genlist = GeneratePlane (f, sections);
		foreach (Triple p in genlist) {
			if (!HasPoint(p))
				points.AddOrdered(p);
		}
		Apply ();
	}
	
	/// <summary>
	/// List.Remove keeps the remaining cubes in sorted order.
	/// </summary>
	public void RemovePlane(Face f, Pair<int> sections)
	{
		List<Triple> genlist = GeneratePlane (f, sections);
		foreach (Triple p in genlist) {
			if (HasPoint(p))
				points.Remove(p);
		}
		Apply ();
	}

	public void RemovePoint(Triple p)
	{
		if (!HasPoint (p))
			return;
		points.Remove (p);
		Apply ();
	}

	/// <summary>
	/// Except keeps the remaining cubes in their existing order and also drops any duplicates.
	/// </summary>
	public void RemovePoints(List<Triple> ps){
		points = points.Except (ps).ToList ();
		Apply ();
	}


	public bool HasNeighbour(Triple t, Triple.Direction dir)
	{
		return HasPoint (t.Move (dir));
	}

	/// <summary>
	/// Index 0 also matches faces whose cube has no tile array.
	/// </summary>
	public List<Face> GetFacesOfIndex(int index){
		List<Face> result = new List<Face> ();
		foreach (Face f in _faces) {
			if (GetFaceTile (f) == index) {
				result.Add (f);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the cached list itself, which Apply replaces on every geometry change.
	/// </summary>
	public List<Face> GetFaces(){
		return _faces;
	}
	public List<Triple> GetPoints()
	{
		return points;
	}
	List<Face> _faces;
	/// <summary>
	/// Builds the exposed faces of all cubes. It expects at least one point, sorted with x as the
	/// primary key. precursor marks the start of the previous x group, and each neighbour search
	/// runs from there until x passes curx + 1, because a neighbour differs by one along a single
	/// axis. A side whose neighbouring cube is missing yields a face, inserted in sorted order.
	/// </summary>
	List<Face> GenerateFaces(){
		// generate array of faces from points
		List<Face> t = new List<Face>();
		int curx = points [0].x;
		int precursor = 0;
		int postcursor = 0;

		int c = points.Count;

		for (int j = 0; j < c; j++) {
			Triple q = points [j];
			int qx = q.x;
			// A new x value starts a new group; the old group's start becomes the search start.
			if (qx != curx) {
				precursor = postcursor;
				postcursor = j;
				curx = qx;
			}

			for (Triple.Direction i = Triple.Direction.Up; i < Triple.Direction.NUM; i++) {
				bool b = false;
				Triple candpoint = q.Move (i);
				for (int k = precursor; k < c; k++) {			
					Triple u = points [k];
					if (u.x > curx + 1)
						break;
					if (u.Equals (candpoint)) {
						b = true;
						break;
					}
				}
				if (!b) {
					Face tt = q.Face (i);
					t.AddOrdered(tt);
				}
			}
		}
		return t;
	}
	/// <summary>
	/// Counts cubes, not entities.
	/// </summary>
	public int Volume ()
	{
		return points.Count;
	}

	public List<Edge> GetEdges(){
		return _edges;
	}
	List<Edge> _edges;

	/// <summary>
	/// Maps a hit's UV to a face grid cell. r is the border's share of the face: UVs inside the
	/// border give -1 or segments, and the rest are scaled across the inner area. With 4 segments
	/// and r 0.1, u 0.5 gives floor(4*0.4/0.8) = 2, u 0.05 gives -1, and u 0.95 gives 4.
	/// </summary>
	public static Pair<int> UVsToFaceCoords(RaycastHit hitinfo)
	{
		Vector2 tcoord = hitinfo.textureCoord;
		float r = VoxelRenderer.bordersize / VoxelRenderer.edgesize;
		int a, b;
		if (tcoord.x < r) {
			a = -1;
		} else if (1f - tcoord.x < r) {
			a = VoxelRenderer.segments;
		}
		else
			a = Mathf.FloorToInt ((VoxelRenderer.segments * (tcoord.x - r)) / (1 - 2 * r));
		
		if (tcoord.y < r) {
			b = -1;
		} else if (1f - tcoord.y < r) {
			b = VoxelRenderer.segments;
		}
		else
			b = Mathf.FloorToInt ((VoxelRenderer.segments * (tcoord.y - r)) / (1 - 2 * r));
		return new Pair<int>(a, b);
	}

	/// <summary>
	/// Faces are built first because GenerateEdges reads them through GetFaces.
	/// </summary>
	void Apply(){
		_faces = GenerateFaces ();
		_edges = GenerateEdges ();
	}

	/// <summary>
	/// Rebuilds faces and edges after .NET deserialization.
	/// </summary>
	[OnDeserialized()]
	internal void OnDeserializedMethod(StreamingContext context)
	{
		Apply ();
	}

	/// <summary>
	/// Pairs faces from the sorted face list. The inner scan stops once a face's cube x exceeds ox
	/// + 1, which relies on the sort by x. Face.Neighbours decides whether a pair shares an edge.
	/// </summary>
	List<Edge> GenerateEdges(){
		List<Edge> result = new List<Edge>();
		List<Face> f = GetFaces();
		for(int i = 0, c = f.Count; i < c; i++){
			Face x = f[i];
			int ox = x.parent.x;
			for(int j = i + 1; j < c; j++){
				Face y = f[j];
				int oy = y.parent.x;
				if (oy > ox + 1)
					break;
				if (Face.Neighbours(x, y))
					result.Add(new Edge(new Pair<Face>(x, y)));
			}
		}
		return result;
	}

	/// <summary>
	/// Converts edge coordinate edgecoord to a world point. It then tests the border cells on all
	/// four sides of f (row -1, row segments, column -1, column segments) and returns the one whose
	/// world position is nearest.
	/// </summary>
	Position GetNeighbouringGridCellToEdge(Edge e, int edgecoord, Face f){
		float bestdist = 100000;
		Vector3 v = e.IntrinsicToWorld (VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, edgecoord);
		
		Pair<int> bestresult = new Pair<int>(0,0);
		for (int mm = 0; mm < VoxelRenderer.segments; mm++) {
			Pair<int> xc = new Pair<int>(mm, VoxelRenderer.segments);
			Vector3 e1 = f.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, xc);
			
			float n = Vector3.Distance(e1, v);
			if (n < bestdist)
			{
				bestdist = n;
				bestresult = xc;
			}
			xc = new Pair<int>(mm, -1);
			e1 = f.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, xc);
			
			n = Vector3.Distance(e1, v);
			if (n < bestdist)
			{
				bestdist = n;
				bestresult = xc;
			}
			xc = new Pair<int>(-1, mm);
			e1 = f.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, xc);
			
			n = Vector3.Distance(e1, v);
			if (n < bestdist)
			{
				bestdist = n;
				bestresult = xc;
			}
			xc = new Pair<int>(VoxelRenderer.segments, mm);
			e1 = f.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, xc);
			
			n = Vector3.Distance(e1, v);
			if (n < bestdist)
			{
				bestdist = n;
				bestresult = xc;
			}
		}
		return new Position (f, bestresult);
	}
	
	/// <summary>
	/// Gives the nearest border cell on each of the edge's two faces.
	/// </summary>
	public Pair<Position> GetNeighbouringGridCellsToEdge(Edge e, int edgecoord)
	{		
		return new Pair<Position>(GetNeighbouringGridCellToEdge(e, edgecoord, e.parents.x),
		                          GetNeighbouringGridCellToEdge(e, edgecoord, e.parents.y));
	}

	/// <summary>
	/// coords must name a border cell, with -1 or segments on one axis. A corner is only logged,
	/// and the x tests win. The border chooses a tangent direction, f.MidPoint turns it into a
	/// volume, and the edge whose other face lists that volume among its Midpoints is returned. If
	/// none matches, an error is logged and the first edge is returned.
	/// </summary>
	public Edge GetEdge(Face f, Pair<int> coords)
	{
		if (coords.x != Mathf.Clamp(coords.x, 0, VoxelRenderer.segments - 1)
		    && coords.y != Mathf.Clamp(coords.y, 0, VoxelRenderer.segments - 1))
		{
			Debug.LogError ("Corner piece ... ");
		}

		Pair<Triple> tans = f.side.TangentTriples ();
		Triple edirection;
		if (coords.x == -1)
			edirection = tans.y;
		else if (coords.x == VoxelRenderer.segments)
			edirection = -tans.y;
		else if (coords.y == -1)
			edirection = -tans.x;
		else if (coords.y == VoxelRenderer.segments)
			edirection = tans.x;
		else {
			Debug.LogError ("error");
			edirection = Triple.zero;
		}

		Triple vol = f.MidPoint (edirection);
		List<Edge> edges = GetEdges ();
		foreach (Edge e in edges) {
			if (e.parents.x.Equals (f)) {
				if (e.parents.y.Midpoints ().IndexOf (vol) >= 0)
					return e;
			}
			if (e.parents.y.Equals (f)) {
				if (e.parents.x.Midpoints ().IndexOf (vol) >= 0)
					return e;
			}
		}
		Debug.LogError ("edge not found to face " + f + " in direction " + coords.ToString ());
		return edges [0];
	}

	/// <summary>
	/// Finds the face reached by crossing f's edge in movedir. A cube at parent + side + movedir is
	/// tested first, then one at parent + movedir, and the first one present is the cube whose face
	/// is searched for among f's edges. With neither cube, the move wraps onto the same cube's face
	/// on side movedir. If no edge matches, f is returned unchanged.
	/// </summary>
	public Face Move(Face f, Triple.Direction movedir)
	{
		if (movedir.ParallelTo (f.side))
			Debug.LogError ("trying to move normal to face:/ ");

		bool crease = false;
		Triple v = f.parent + f.side.ToTriple () + movedir.ToTriple ();
		if (HasPoint (v))
			crease = true;
		if (!crease) {
			v = f.parent + movedir.ToTriple ();
			if (HasPoint (v))
				crease = true;
		}

		if (!crease) {
			return new Face (f.parent, movedir);
		} else {
			List<Edge> edges = GetEdges ();
			foreach (Edge e in edges) {
				if (e.parents.x.Equals (f)) {
					if (e.parents.y.parent.Equals (v)) {
						return e.parents.y;
					}
				}
				if (e.parents.y.Equals (f)) {
					if (e.parents.x.parent.Equals (v)) {
						return e.parents.x;
					}
				}
			}
		}
		return f;
	}

	/// <summary>
	/// Needs one free cell beyond p_a.
	/// </summary>
	public bool CanPushFromTo(EntityData e, Triple p_a, Triple p_b)
	{
		return CanPushFromTo (e, p_a, p_b, 1);
	}


	/// <summary>
	/// Balls are updated before whales.
	/// </summary>
	public void UpdateBallAndWhalePositions()
	{
		// update the positions of all balls
		List<EntityData> es = GetEntsOfType (typeof(Ball));
		foreach (EntityData e in es) {
			e.entity.controller.UpdatePosition();
		}
		// and then whales
		List<EntityData> ee = GetEntsOfType (typeof(Whale));
		foreach (EntityData e in ee) {
			e.entity.controller.UpdatePosition ();
		}
	}
	
	/// <summary>
	/// Snapshots the volume locations of balls and whales, so both are expected to be
	/// volume-located. A snapshot not yet consumed by RestoreBallAndWhalePosition is logged and
	/// then overwritten.
	/// </summary>
	public void SaveBallAndWhalePositions(){
		if (ballpositions != null || whalepositions != null)
			Debug.LogError ("ballpositions not null");
		// save the positions of all balls, and whales
		List<EntityData> e = GetEntsOfType (typeof(Ball));
		ballpositions = new List<Triple> ();
		foreach (EntityData ent in e) {
			ballpositions.Add(ent.position.volume.location);
		}
		List<EntityData> w = GetEntsOfType (typeof(Whale));
		whalepositions = new List<Triple> ();
		foreach (EntityData ent in w) {
			whalepositions.Add(ent.position.volume.location);
		}

	}

	List<Triple> ballpositions, whalepositions;

	/// <summary>
	/// Positions are matched to entities by index in GetEntsOfType order, so the entity list order
	/// and counts must not change between save and restore. Both lists are nulled afterwards so the
	/// next save starts clean.
	/// </summary>
	public void RestoreBallAndWhalePosition()
	{
		// update the positions of all balls, and whales
		if (ballpositions == null || whalepositions == null)
			Debug.LogError ("ballpositions or whalepositions is null");
		
		List<EntityData> balls = GetEntsOfType (typeof(Ball));

		if (ballpositions.Count != balls.Count)
			Debug.LogError ("ballpositions has length " + ballpositions.Count + " , but balls has length " + balls.Count);

		for (int i = 0; i < balls.Count; i++) {
			EntityData ent = balls[i];
			Triple pos = ballpositions[i];
			ent.position = new Position(pos, ent.position.layer);
			ent.entity.controller.UpdatePosition();
		}
		ballpositions = null;
		
		List<EntityData> whales = GetEntsOfType (typeof(Whale));
		if (whalepositions.Count != whales.Count)
			Debug.LogError ("whalepositions has length " + whalepositions.Count + " , but balls has length " + whales.Count);
		for (int i = 0; i < whales.Count; i++) {
			EntityData ent = whales[i];
			Triple pos = whalepositions[i];
			ent.position = new Position(pos, ent.position.layer);
			ent.entity.controller.UpdatePosition();
		}
		whalepositions = null;

	}



	/// <summary>
	/// Steps from p_a in the direction p_b - p_a. Any cube, or any non-pushable entity that
	/// obstructs the player, returns false. A cell holding a pushable entity is not counted; other
	/// cells are counted until num is reached, which returns true. With num 1, a box in the next
	/// cell followed by an empty cell gives true.
	/// </summary>
	public bool CanPushFromTo(EntityData e, Triple p_a, Triple p_b, int num){
		Triple step = p_a;
		Triple dir = p_b - p_a;
		Triple a = dir;
		int total = 0;
		do {
			step = step + a;
			if ( HasPoint(step) )
				return false;
			List<EntityData> ents  = GetEntsOverlappingVolume(step);
			// Set true as soon as any entity in the cell is pushable, even if others in the cell
			// are not.
			bool allpushable = false;
			foreach(EntityData pe in ents){
				if (Entity.IsPushable(pe.type))
				{
					allpushable = true;
				}
				else if (Entity.ObstructsPlayer(pe.type))
					return false;
			}
			if (!allpushable){
				total++;
				if (total >= num)
					break;
			}
		} while ( true );
		return true;
	}
}
