/*
 * Moves a paper-sheet player across the faces of a voxel level by flipping it over edges, and
 * tracks the two paint colours on its sides. When idle, Tick polls the arrow keys into shouldmove
 * and sets EntityManager.ShouldUpdateLogic. UpdateLogic turns that key into a target face,
 * trial-runs MoveTo with mock=true, saves state, then repeats MoveTo for real and starts
 * movingtimer. While movingtimer is above zero, Tick animates the flip around the shared edge.
 * When it runs out, SettlePosition carries the orientation over to the new face, plants, stamps
 * paint and reports the finished move. The side colours persist in data.otherdata as a
 * "front,back" pair of enum names.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

[Location(Position.Location.face), OccupiesWholeFace, Layer(Position.Layer.player)]
public class Player : EntityController {

	/// <summary>
	/// Pending key name ("up", "down", "left", "right" or empty), written by Tick and cleared at
	/// the end of UpdateLogic.
	/// </summary>
	public string shouldmove;
	public string input;
    /// <summary>
    /// Holds the key from the previous poll; if the held key changes, lastmovedto is reset.
    /// </summary>
    public string previousinput;
	public bool riding = false;
	/// <summary>
	/// Seconds a flip lasts at speedup 1; movingtimer counts down from this value.
	/// </summary>
	public static float fliptime = .4f;

	/// <summary>
	/// Chosen in UpdateLogic by the move axis and consumed by MockMovement in MoveTo and
	/// SettlePosition; SettlePosition clears both after use.
	/// </summary>
	private bool invertforward = false;
	private bool invertright = false;
	/// <summary>
	/// Starts at -1; a value above zero means a flip animation is running and input is not polled.
	/// </summary>
	public float movingtimer = 0;
	/// <summary>
	/// Screen-up direction for the TwoDimentional camera mode; it follows the side of faces that
	/// are orthogonal to the camera's forward direction.
	/// </summary>
	public Triple.Direction twodeeup;
	/// <summary>
	/// Face the player stood on when the current move began; the flip pivots on its edge with the
	/// target face.
	/// </summary>
	public Face oldface;
	/// <summary>
	/// Face the player last left; a move straight back onto it is refused until the key is released
	/// or changed.
	/// </summary>
	public Face lastmovedto;

	/// <summary>
	/// Time of the last refused-move feedback, so the shake and sound play at most once per
	/// fliptime.
	/// </summary>
	private float lastno;
	/// <summary>
	/// moveforward carried over to the target face of a pending move; it is put back if the move is
	/// refused.
	/// </summary>
	public Triple.Direction targetmoveforward;

	/// <summary>
	/// Speed setting 0 gives a slow 0.6 s flip and 1 gives 0.4 s; any other stored value leaves
	/// fliptime as it is.
	/// </summary>
	public static void SetPlayerSpeed() {
		var movementspeed = PlayerPrefs.GetInt("movementspeed", 1);
		switch(movementspeed) {
		case 0:
			fliptime = .6f;
			break;
		case 1:
			fliptime = .4f;
			break;
		}
	}

	/// <summary>
	/// Key that must be released before polling resumes; set when the 2D up direction flips to its
	/// opposite, so a held key does not carry on in reverse.
	/// </summary>
	private string ignoreupdown = "";

	/// <summary>
	/// Order matters: globalDirToRelativeDir returns these by index, and Tick's polling takes the
	/// first held key in this order.
	/// </summary>
	static readonly string[] directions = new string[] {
		"up",
		"down",
		"left",
		"right",
	};

	/// <summary>
	/// Returns 1 when the face side equals forward × right, which selects the second stored colour
	/// as the down-facing one; otherwise it returns 0, which selects the first.
	/// </summary>
	private int DownFacingIndex() {
		var playerdowndir = this.data.position.face.side.ToTriple().Equals(
			this.data.faceorientation_forward.Cross(this.data.faceorientation_right).ToTriple());
		if(playerdowndir) {
			return 1;
		} else {
			return 0;
		}
	}

	public PaintBucketColorAttribute.PaintColor DownFacingColor() {
		var sidecolors = SideColors();
		switch(DownFacingIndex()) {
		case 0:
			return sidecolors.x;
		case 1:
			return sidecolors.y;
		default:
			Debug.LogError("shouldn't get here");
			return PaintBucketColorAttribute.PaintColor.Unpainted;
		}
	}
	
	public PaintBucketColorAttribute.PaintColor UpFacingColor() {
		var sidecolors = SideColors();
		// Takes the other index, so this always returns the colour that DownFacingColor does not.
		switch(1 - DownFacingIndex()) {
		case 0:
			return sidecolors.x;
		case 1:
			return sidecolors.y;
		default:
			Debug.LogError("shouldn't get here");
			return PaintBucketColorAttribute.PaintColor.Unpainted;
		}
	}

	public bool HasGreen() {
		var sidecolors = SideColors();
		return (sidecolors.x == PaintBucketColorAttribute.PaintColor.Green) || (sidecolors.y == PaintBucketColorAttribute.PaintColor.Green);
	}


	/// <summary>
	/// Checks entities on the faces around the player: a Sentry erases the sheet segment nearest to
	/// it, and a paint bucket recolours one side. The mesh is rebuilt once, and only if something
	/// changed.
	/// </summary>
	void TryStampPaper() {
		List<EntityData> ents = voxel.level.GetEntsAtFacesAround(this.parent.data.position.face);
		bool modified = false;
		
		foreach(EntityData ent in ents) {
			if(ent.type == typeof(Sentry)) {
				parent.data.paper.TryRemoveSegment(GridCoordToSheetCoord(ent.position.face, ent.position.coord, parent.data));
				modified = true;
			}

			// This is placed after the Sentry check, so segments are still erased while frozen;
			// painting is allowed then only with an incubator in the player's volume.
			if(level.frozen && !level.IncubatorAt(data.position.face.NormalVolume())) continue;

			var attrs = ent.type.GetCustomAttributes(typeof(PaintBucketColorAttribute), false);
			if(attrs.Length > 0) {
				var sidecolors = SideColors();
				// Same test as DownFacingIndex, so the bucket replaces the down-facing colour and
				// keeps the other one.
				var isforwardup = data.position.face.side.ToTriple().Equals(data.faceorientation_forward.Cross(data.faceorientation_right).ToTriple());
				var paintbuckettype = (PaintBucketColorAttribute) attrs[0];
				if(isforwardup) {
					sidecolors = new Pair<PaintBucketColorAttribute.PaintColor>(sidecolors.x, paintbuckettype.Color);
				} else {
					sidecolors = new Pair<PaintBucketColorAttribute.PaintColor>(paintbuckettype.Color, sidecolors.y);
				}
				SetSideColors(sidecolors.x, sidecolors.y);
				modified = true;
			}
		}
		
		if(modified) {
			RegenMesh();
		}
	}

	void RegenMesh() {
		var sidecolors = SideColors();
		parent.data.paper.GenerateMesh(parent.gameObject, sidecolors.x, sidecolors.y, false);
	}

	/// <summary>
	/// Parses otherdata, for example "Green,Unpainted" into (Green, Unpainted); empty data is first
	/// set to Unpainted on both sides.
	/// </summary>
	Pair<PaintBucketColorAttribute.PaintColor> SideColors() {
		if(data.otherdata == "") {
			SetSideColors(PaintBucketColorAttribute.PaintColor.Unpainted, PaintBucketColorAttribute.PaintColor.Unpainted);
		}
		string[] split = data.otherdata.Split(',');
		var first = (PaintBucketColorAttribute.PaintColor) System.Enum.Parse(typeof(PaintBucketColorAttribute.PaintColor), split[0]);
		var second = (PaintBucketColorAttribute.PaintColor) System.Enum.Parse(typeof(PaintBucketColorAttribute.PaintColor), split[1]);
		return new Pair<PaintBucketColorAttribute.PaintColor>(first, second);
	}

	void SetSideColors(PaintBucketColorAttribute.PaintColor front, PaintBucketColorAttribute.PaintColor back) {
		data.otherdata = front.ToString()+","+back.ToString();
	}

	/// <summary>
	/// Brute-force search over all segments × segments sheet vertices for the one nearest, in world
	/// space, to the grid coordinate on face f. The vertex positions come from the entity's current
	/// transform, so the result depends on how it is posed right now.
	/// </summary>
	public static Pair<int> GridCoordToSheetCoord(Face f, Pair<int> gridcoord, EntityData data) {
		Vector3 worldglobal = f.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize, VoxelRenderer.segments, gridcoord);
		var smallestdistance = 1000f;
		// Returned unchanged if no vertex lies within the starting distance of 1000.
		var nearestindecies = new Pair<int>(-666,-666);
		for(int i = 0; i < VoxelRenderer.segments; i++) {
			for(int j = 0; j < VoxelRenderer.segments; j++) {
				Vector3 vertexglobal = data.paper.IntrinsicToWorld(new Pair<int>(i, j), data.entity.gameObject);
				var dist = Vector3.Distance(worldglobal, vertexglobal);
				if(dist < smallestdistance) {
					smallestdistance = dist;
					nearestindecies = new Pair<int>(i,j);
				}
			}
		}
		
		return nearestindecies;
	}

	public override void OnCreate(object param) {
		twodeeup = data.position.face.side;
		shouldmove = "";
		movingtimer = -1;
		oldface = this.parent.data.position.face;
		lastmovedto = this.parent.data.position.face;
        // Editor placement takes its orientation from the face tangents and starts green on the
        // first side and unpainted on the second.
        if ((string) param == "editorinit")
        {
            data.faceorientation_forward = data.position.face.TangentDirections().x;
            data.faceorientation_moveforward = data.faceorientation_forward;
            data.faceorientation_right = data.position.face.TangentDirections().y;
            SetSideColors(PaintBucketColorAttribute.PaintColor.Green, PaintBucketColorAttribute.PaintColor.Unpainted);
        }

        if(parent.data.paper.ungenerated) {
			parent.data.paper.GeneratePaper();
		}
		RegenMesh();

		targetmoveforward = parent.data.faceorientation_moveforward;
		UpdatePosition();
	}

	/// <summary>
	/// Debug rebuild bound to the b key in the editor: a new sheet with both sides unpainted.
	/// </summary>
	public void RegenPaper() {
		parent.data.paper.GeneratePaper();
		SetSideColors(PaintBucketColorAttribute.PaintColor.Unpainted, PaintBucketColorAttribute.PaintColor.Unpainted);
		RegenMesh();
	}
	
	public override void Tick() {
		// A riding player is driven from elsewhere, so it neither polls input nor animates.
		if(riding) return;
		if(Voxel.IsInGameEditor() && !this.voxel.GetComponent<InGameEditor>().isplaying) {
			return;
		}
		if(movingtimer <= 0)
		{
			if(Application.isEditor) {
				if(Input.GetKey("b")) {
					RegenPaper();
				}
				if(Input.GetKeyDown("f")) {
					if(voxel.level.frozen) {
						voxel.Thaw();
					} else {
						voxel.Freeze();
					}
				}
			}

			// While a key is being ignored, no new input is read until that key is released.
			if(ignoreupdown != "") {
				if(Input.GetKey(ignoreupdown) == false) {
					ignoreupdown = "";
				}
			} else if (iTween.Count("mov") == 0 && MouseOrbit.IsActive == false) {
                bool foundInput = false;
                previousinput = input;
                // Only the first held key in directions order is taken; with up and left held
                // together, up wins.
                foreach (string s in directions)
				{
					if(Input.GetKey(s))
					{
						foundInput = true;
						shouldmove = s;
                        input = shouldmove;
						EntityManager.ShouldUpdateLogic = true;
						break;
					}
				}
                // Releasing or switching keys clears lastmovedto, so the player may step back onto
                // the face it just left.
                if (!foundInput || input != previousinput)
                {
                    lastmovedto = Face.FarAway();
                }
			}
		}
		else
		{
			// The pose is reset to oldface every frame and then rotated by the total angle so far,
			// so rotation does not build up across frames.
			parent.transform.position = oldface.Center(VoxelRenderer.edgesize);
			parent.transform.rotation = Quaternion.LookRotation(
				parent.data.faceorientation_forward.ToVector(),
				Vector3.Cross(parent.data.faceorientation_forward.ToVector(), parent.data.faceorientation_right.ToVector())
				);
			parent.transform.position += oldface.side.ToVector() * VoxelRenderer.bordersize / 2;
			Edge moveedge = new Edge(oldface, parent.data.position.face);
			Vector3 edgepos = moveedge.Center(VoxelRenderer.edgesize) + moveedge.Normal() * Mathf.Sqrt(2) * VoxelRenderer.bordersize / 2;
			Vector3 edgedir = -(moveedge.Tangent().ToVector());

			float rotateby;
			float speedup;
			Triple oldfaceparent = oldface.parent;
			// Same parent: flip 270° over the outer edge. Same side: 180° across a flat seam.
			// Otherwise: 90° into an inner corner. Speedup keeps the angular speed the same; at
			// fliptime 0.4, 270/0.4, 180/(0.4/1.5) and 90/(0.4/3) are all 675°/s.
			if(oldfaceparent.Equals(parent.data.position.face.parent))
			{
				rotateby = -270;
				speedup = 1;
			}
			else if(oldface.side == parent.data.position.face.side)
			{
				rotateby = 180;
				speedup = 1.5f;
			}
			else
			{
				rotateby = 90;
				speedup = 3;
			}

			movingtimer -= speedup * Time.deltaTime;
			// The fraction runs from 0 toward 1 as movingtimer falls; with speedup 1 and 0.1 s
			// elapsed it is 0.25, giving -67.5° of the -270°.
			parent.transform.RotateAround(edgepos, edgedir, (fliptime - movingtimer) / fliptime * rotateby);
			if(movingtimer <= 0)
            {
                SettlePosition();
			}
		}
	}

    /// <summary>
    /// Order matters: the orientation must be transported before TryPlant reads the up-facing
    /// colour, and the flags must be cleared before the next move.
    /// </summary>
    public void SettlePosition()
    {
        MockMovement(parent.data.position, ref parent.data, oldface, invertforward, invertright);
        invertforward = false;
        invertright = false;
        UpdatePosition();
        TryPlant();
        TryStampPaper();

        SoundEffectManager.PlayExact(SoundEffectManager.Sample.playermove);
        voxel.GetComponent<EntityManager>().OnPlayerMoveFinished(oldface, parent.data.position.face);
        Parent.voxel.level.CheckComplete();
    }

	void TryPlant() {
		if(level.frozen) return;
		if(this.UpFacingColor() == PaintBucketColorAttribute.PaintColor.Green) {
			var tile = level.GetFaceTile(oldface);
			// Tile values below 2 allow planting; any unplantable entity in or on oldface's volume
			// blocks it.
			if(tile < 2) {
				var ents = level.GetEntsSittingInVolume(oldface.NormalVolume());
				ents.AddRange(level.GetEntsSittingOnFace(oldface));
				
				bool shouldplant = true;
				foreach(var ent in ents) {
					if(Entity.Unplantable(ent.type)) {
						shouldplant = false;
						break;
					}
				}
				if(shouldplant) {
					SoundEffectManager.PlayHigh(SoundEffectManager.Sample.overblip);
					// The planted wall fills the volume in front of the face just left.
					voxel.GetComponent<EntityManager>().SpawnEntity(typeof(BigWall_Planted), new Position(oldface.NormalVolume()), "growanim");
					voxel.level.OnVolumeModified(false, true);
				}
			}
		}
	}

	public override void UpdatePosition() {
		UpdatePosition(parent.data);
	}

	void UpdatePosition(EntityData data) {
		// When riding, only the rotation is set; the position stays as it is. Otherwise the sheet
		// is lifted half a border off the face.
		if(!riding) parent.transform.position = data.position.face.Center(VoxelRenderer.edgesize);
		parent.transform.rotation = Quaternion.LookRotation(
			data.faceorientation_forward.ToVector(),
			Vector3.Cross(data.faceorientation_forward.ToVector(), data.faceorientation_right.ToVector())
			);
		if(!riding) parent.transform.position += data.position.face.side.ToVector() * VoxelRenderer.bordersize / 2;
	}

    /// <summary>
    /// Inverse of the switch in UpdateLogic: moveforward means up, its inverse down, a quarter turn
    /// (1) about the face side left and three quarters (3) right. Any other direction yields an
    /// empty string, and then no move is made.
    /// </summary>
    string globalDirToRelativeDir(Triple.Direction dir)
    {
        if (dir == parent.data.faceorientation_moveforward) return directions[0];
        else if (dir == parent.data.faceorientation_moveforward.Invert()) return directions[1];
        else if (dir == parent.data.faceorientation_moveforward.RotateAround(parent.data.position.face.side, 1)) return directions[2];
        else if (dir == parent.data.faceorientation_moveforward.RotateAround(parent.data.position.face.side, 3)) return directions[3];
        else Debug.LogError("Cannot convert " + dir.ToString() + " to relative direction");
        return "";
    }

	public override void UpdateLogic() {
		// Keeps the key as pressed, before the 2D remapping below overwrites shouldmove; it is
		// needed for ignoreupdown.
		string move = shouldmove;
	
		oldface = this.parent.data.position.face;
		invertforward = false;
		invertright = false;
		Position newpos = new Position();
		
		// An obstructing entity in the current face's volume pins the player in place.
		if(!CanMoveFrom(parent.data.position))
			return;
		if(voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.TwoDimentionalFixed
			|| voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.TwoDimentional) {
			
			Triple.Direction fwd;
			Triple.Direction bwd;
			Triple.Direction up;
			Triple.Direction down;
			Triple.Direction left;
			Triple.Direction right;
			
			// TwoDimentional takes up from twodeeup, which follows the player; TwoDimentionalFixed
			// takes up from the camera config.
			if(voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.TwoDimentional) {
				fwd = voxel.level.cameraconfig.fixed_camera_direction_forward.Invert();
				bwd = fwd.Invert();
				up = this.twodeeup;
				down = twodeeup.Invert();
				left = up.RotateAround(fwd, 1);
				right = up.RotateAround(fwd, 3);
			} else {
				fwd = voxel.level.cameraconfig.fixed_camera_direction_forward.Invert();
				bwd = fwd.Invert();
				up = voxel.level.cameraconfig.fixed_camera_direction_up;
				down = voxel.level.cameraconfig.fixed_camera_direction_up.Invert();
				left = fwd.Cross(down);
				right = left.Invert();
			}
			
			Triple.Direction dir = parent.data.position.face.side;
			
			// Picks the world direction that means screen-up on the current face: up on the four
			// faces around the view axis, fwd on the down face and bwd on the up face.
			Triple.Direction convertedmove = dir == fwd ?
				up :
				dir == bwd ?
					up :
					dir == left ?
					up :
					dir == right ?
					up :
					dir == down ?
					fwd :
					dir == up ?
					bwd :
					Triple.Direction.MAX;
			
			switch(shouldmove) {
			case "up":
				break;
			case "down":
				convertedmove = convertedmove.RotateAround(dir, 2);
				break;
			case "left":
				// On the bwd face the axis is inverted so left and right are not mirrored compared
				// with the other faces.
				convertedmove = convertedmove.RotateAround(dir == bwd ? dir.Invert() : dir, 1);
				break;
			case "right":
				convertedmove = convertedmove.RotateAround(dir == bwd ? dir.Invert() : dir, 3);
				break;
			default:
				break;
			}
			
			// If the direct move is blocked by static scenery, the move is retried as a neighbour
			// reached by the plain screen direction. It is taken only when exactly one
			// unobstructed face leads back to oldface by the opposite step.
			if(IsStaticObstructionBetween(oldface, voxel.level.Move(oldface, convertedmove))) {
				
				Triple.Direction twodeemove = Triple.Direction.MAX;
				switch(shouldmove) {
				case "up":
					twodeemove = up;
					break;
				case "down":
					twodeemove = down;
					break;
				case "left":
					twodeemove = left;
					break;
				case "right":
					twodeemove = right;
					break;
				default:
					break;
				}
				
				int nummoves = 0;
				Face forwardface = oldface;
				
				List<Face> listfacesaround = level.GetFacesAround(oldface);
				foreach(Face f in listfacesaround) {
					if(f.HasTangent(twodeemove) == false) continue;
					if(IsStaticObstructionBetween(oldface, f)) {
						continue;
					}
					Face back = level.Move(f, twodeemove.Invert());
					if(back.Equals(oldface)) {
						nummoves++;
						forwardface = f;
					}
				}
				if(nummoves == 1) {
					Edge moveedge = new Edge(oldface, forwardface);
					convertedmove = moveedge.GetRelativePosition();
				}
			}
			
			// Turns the global direction back into a relative key, so that the shared switch below
			// handles both camera styles.
			shouldmove = globalDirToRelativeDir(convertedmove);
		}
        bool move1face = false;
		
		switch(shouldmove) {
		case "up":
			// Up and down move along moveforward and flip forward on landing; left and right flip
			// right instead.
			newpos = new Position(this.voxel.level.Move(parent.data.position.face, parent.data.faceorientation_moveforward));
			invertforward = true;
			move1face = true;
			break;
		case "down":
			newpos = new Position(this.voxel.level.Move(parent.data.position.face, parent.data.faceorientation_moveforward.Invert()));
			invertforward = true;
			move1face = true;
			break;
		case "left":
			newpos = new Position(this.voxel.level.Move(parent.data.position.face, parent.data.faceorientation_moveforward.RotateAround(this.parent.data.position.face.side, 1)));
			invertright = true;
			move1face = true;
			break;
		case "right":
			newpos = new Position(this.voxel.level.Move(parent.data.position.face, parent.data.faceorientation_moveforward.RotateAround(this.parent.data.position.face.side, 3)));
			invertright = true;
			move1face = true;
			break;
		default:
			break;
		}
		
		if(lastmovedto.Equals(newpos.face)) {
			move1face = false;
		}
		
		if(move1face) {
			// When this returns true the move is abandoned this tick.
			if(ResounderCoordinator.TryPickPlayer()) {
				return;
			}
			var backup = targetmoveforward;
			targetmoveforward = parent.data.faceorientation_moveforward.ParallelTransport(oldface.side, newpos.face.side);
			// The mock pass tests the move with pushes undone afterwards; only after it succeeds
			// are state saved and the real pass run.
			if(MoveTo(newpos, true)) {
				iTween.Stop(parent.gameObject);
				voxel.levelloader.SaveState(Voxel.IsInGameEditor() ? false:true);
				
				MoveTo(newpos, false);
				// This is still the old face, since position is assigned two lines down.
				Face lastfacemoved = parent.data.position.face;

				voxel.GetComponent<EntityManager>().OnPlayerMove(lastfacemoved, newpos.face);
				parent.data.position = newpos;
				movingtimer = fliptime;
				lastfacemoved = newpos.face;
				if(lastfacemoved.side.OrthogonalTo(voxel.level.cameraconfig.fixed_camera_direction_forward)) {
					if(twodeeup != lastfacemoved.side) {
						if(voxel.level.cameraconfig.cameramode == CameraConfig.CameraMode.TwoDimentional) {
							// If 2D up turns to its exact opposite, the held key would now mean
							// the reverse, so that key is ignored until released.
							if(twodeeup.Invert() == lastfacemoved.side) {
								ignoreupdown = move;
							}
						}
						twodeeup = lastfacemoved.side;
					}
				}
				lastmovedto = oldface;
			} else {
				if(Time.time - lastno > fliptime) {
					lastno = Time.time;
					iTween.ShakePosition(parent.gameObject, Vector3.one / 15f, fliptime/3);
					SoundEffectManager.Play(SoundEffectManager.Sample.cantmove);
				}
				targetmoveforward = backup;
			}
		}
		shouldmove = "";
	}

	/// <summary>
	/// Transports all three orientation vectors from the old face side to the new one. Only forward
	/// or right is inverted, and moveforward never is, so a held up key keeps travelling the same
	/// way after each flip.
	/// </summary>
	private static void MockMovement(Position pos, ref EntityData mockpos, Face oldface, bool invertforward, bool invertright) {
		mockpos.faceorientation_forward = mockpos.faceorientation_forward.ParallelTransport(oldface.side, pos.face.side);
		mockpos.faceorientation_moveforward = mockpos.faceorientation_moveforward.ParallelTransport(oldface.side, pos.face.side);
		mockpos.faceorientation_right = mockpos.faceorientation_right.ParallelTransport(oldface.side, pos.face.side);
		if(invertforward) {
			mockpos.faceorientation_forward = mockpos.faceorientation_forward.Invert();
		}
		if(invertright) {
			mockpos.faceorientation_right = mockpos.faceorientation_right.Invert();
		}
	}

	/// <summary>
	/// Non-obstructing types never block. Whole-face and non-face entities always block. Partial
	/// face entities block only on the player's own voxel and where the sheet mask is set at the
	/// nearest sheet vertex.
	/// </summary>
	private static bool ObstructsPlayer(EntityData playerdata, EntityData entity) {
		if(Entity.ObstructsPlayer(entity.type) == false) return false;

		if(entity.position.location == Position.Location.face) {
			if(Entity.OccupiesWholeFace(entity.type)) {
				return true;
			}
			Pair<int> relpos;
			var faceparent = entity.position.face.parent;
			if(faceparent.Equals(playerdata.position.face.parent)) {
				relpos = Player.GridCoordToSheetCoord(entity.position.face, entity.position.coord, playerdata);
				if(playerdata.paper.papermask[relpos.x, relpos.y]) {
					return true;
				}
			}
			return false;
		} else {
			return true;
		}
	}
	
	public bool CanMoveFrom(Position p) {
		Level level = parent.voxel.level;
		List<EntityData> ents;
		
		ents = level.GetEntsSittingInVolume(p.face.NormalVolume());
		
		foreach(EntityData ent in ents) {
			if(ObstructsPlayer(data, ent)) {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Pushes whatever occupies volume p in direction dir and reports whether the way is clear. A
	/// solid level point fails at once and pushes nothing.
	/// </summary>
	private bool ApplyForce(Triple p, Triple.Direction dir, Triple.Direction gravity, EntityData mockdata, bool mock, bool whaleforce) {
		bool ret = true;

		if(voxel.level.HasPoint(p)) {
			ret = false;
			return ret;
		}
	
		List<EntityData> ents = level.GetEntsOverlappingVolume(p);

		//Force whales
		if(whaleforce) {
			List<EntityData> allwhales = voxel.level.GetEntsOfType(typeof(Whale));
			List<List<EntityData>> separatedwhalebeams = EntityData.SortIntoBeams(allwhales, p);
			// Whales on beams not parallel to the push, and within their reach in that direction,
			// are pushed. Their results do not affect the return value.
			foreach(Triple.Direction whalebeamdir in System.Enum.GetValues(typeof(Triple.Direction))) {
				if(whalebeamdir == Triple.Direction.MAX) continue;
				if(whalebeamdir.ParallelTo(dir)) continue;
				
				List<EntityData> whales = separatedwhalebeams[(int) whalebeamdir];
				foreach(var whale in whales) {
					Whale w = (Whale) whale.entity.controller;
					
					Volume vol = whale.position.volume;
					Triple.Direction whaledist;
					int distance = Triple.HandleDistance(vol.location, p, out whaledist);
					if(distance >= 0 && distance <= w.distances[(int) whaledist]) {
						w.TryPush(dir, gravity, mock);
					}
				}
			}
		}

		//Force balls
		foreach(EntityData ent in ents) {

			if(Entity.IsPushable(ent.type)) {
				Ball theball = (Ball) ent.entity.controller;
				// Once ret is false, && skips TryPush, so later balls in the list are not pushed.
				ret = ret && theball.TryPush(dir, gravity, mock);
				continue;
			} else if(Entity.CanPushThrough(ent.type)) {
				continue;
			}
			if(ObstructsPlayer(mockdata, ent)) {
				ret = false;
				break;
			}
		}

		return ret;
	}

	/// <summary>
	/// Clears running ball and whale animations before a real move sets up new ones.
	/// </summary>
	private void StopBallsAndWhales() {
		List<EntityData> allballs = voxel.level.GetEntsOfType(typeof(Ball));
		foreach(EntityData data in allballs) {
			Ball controller = (Ball) data.entity.controller;
			controller.ResetAnimation();
		}

		List<EntityData> allwhales = voxel.level.GetEntsOfType(typeof(Whale));
		foreach(EntityData data in allwhales) {
			Whale controller = (Whale) data.entity.controller;
			controller.ResetAnimation();
		}
	}

	/// <summary>
	/// Uses the stored player data, not the trial copy MoveTo builds.
	/// </summary>
	private bool CanPlayerSitAt(Face f) {
		List<EntityData> ents = voxel.level.GetEntitiesOn(f);
		foreach(var ent in ents) {
			if(ObstructsPlayer(data, ent)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only static obstructors count, so movable objects do not redirect 2D path choices. For a
	/// flip over a convex edge, the volume around the edge is checked too.
	/// </summary>
	private bool IsStaticObstructionBetween(Face oldface, Face newface) {
		if(IsStaticObstructionAt(newface)) return true;
		if(oldface.parent.Equals(newface.parent)) {
			var edge = new Edge(oldface, newface);
			Triple edgevol = edge.NormalVolume();
			if(IsStaticObstructionAt(edgevol)) return true;
		}
		return false;
	}

	private bool IsStaticObstructionAt(Face face) {
		List<EntityData> ents = level.GetEntsOverlappingWholeFace(face);
		foreach(var ent in ents) {
			if(Entity.IsStatic(ent.type) && Entity.ObstructsPlayer(ent.type)) {
				return true;
			}
		}
		return false;
	}

	private bool IsStaticObstructionAt(Triple vol) {
		List<EntityData> ents = level.GetEntsSittingInVolume(vol);
		foreach(var ent in ents) {
			if(Entity.IsStatic(ent.type) && Entity.ObstructsPlayer(ent.type)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Applies the move to a cloned copy of the data and poses the transform there, because
	/// ObstructsPlayer reads sheet vertices from the live transform. Any failure restores the pose
	/// from the real data.
	/// </summary>
	private bool MoveTo(Position p, bool mock)
	{
		if(!mock) {
			StopBallsAndWhales();
		}

		var playerdata = parent.data.Clone();
		playerdata.position = p;
		MockMovement(p, ref playerdata, oldface, invertforward, invertright);
		UpdatePosition(playerdata);

		var newface = p.face;
		// Stepping onto a FreezeTrigger in an unfrozen level pushes with gravity MAX.
		var frozen = !voxel.level.frozen && voxel.level.HasEntsSittingOnFaceOfTypes(newface, typeof(FreezeTrigger));
		var oldvol = oldface.NormalVolume();
		var newvol = newface.NormalVolume();
		
		List<EntityData> ents;
		ents = level.GetEntitiesOn(p.face);
		foreach(var ent in ents) {
			if(ObstructsPlayer(playerdata, ent)) {
				UpdatePosition(parent.data);
				voxel.level.OnVolumeModified();
				return false;
			}
		}

		bool ret = true;
		if(oldface.parent.Equals(newface.parent)) {
			// svol is the volume the sheet sweeps through on its way around the edge. It is pushed
			// along the edge first, and that result is ignored. It is then pushed along the move
			// direction before the destination volume is pushed.
			Triple svol = oldface.NormalVolume().Move(newface.side);

			Triple.Direction edgedir = (svol-oldvol).ToDirection();
			Triple.Direction playermovedir = (newvol-svol).ToDirection();
			Triple.Direction edgegravity = playermovedir.Invert();
			
			// Trial pushes are recorded and restored below, so a mock pass leaves balls and whales
			// where they were.
			if(mock) voxel.level.SaveBallAndWhalePositions();
			ApplyForce(svol, edgedir, frozen ? Triple.Direction.MAX : playermovedir, playerdata, mock, true);
			if(!mock && !frozen) voxel.level.OnVolumeModified();
			ret = ret && ApplyForce(svol, playermovedir, frozen ? Triple.Direction.MAX : edgegravity, playerdata, mock, false);

			if(!mock) {
				List<EntityData> allballs = voxel.level.GetEntsOfType(typeof(Ball));
				foreach(EntityData data in allballs) {
					Ball controller = (Ball) data.entity.controller;
					// Delays ball and whale animations by half a flip so they move partway through
					// the player's flip.
					controller.AddAnimDelay(fliptime/2);
				}

				List<EntityData> allwhales = voxel.level.GetEntsOfType(typeof(Whale));
				foreach(EntityData data in allwhales) {
					Whale controller = (Whale) data.entity.controller;
					controller.AddAnimDelay(fliptime/2);
				}
			}

			ret = ret && ApplyForce(newvol, playermovedir, frozen ? Triple.Direction.MAX : edgegravity, playerdata, mock, true);
			if(!mock && !frozen) voxel.level.OnVolumeModified();
			ret = ret && CanPlayerSitAt(newface);
			if(mock) voxel.level.RestoreBallAndWhalePosition();
			

		} else if(oldface.side == newface.side) {
			// Flat move: the destination volume is pushed along the move, with gravity pointing
			// into the face.
			Triple.Direction edgedir = (newvol-oldvol).ToDirection();
			Triple.Direction playergravity = newface.side.Invert();
			

			if(mock) voxel.level.SaveBallAndWhalePositions();
			ret = ret && ApplyForce(newvol, edgedir, frozen ? Triple.Direction.MAX : playergravity, playerdata, mock, true);
			if(!mock && !frozen) voxel.level.OnVolumeModified();
			ret = ret && CanPlayerSitAt(newface);
			if(mock) voxel.level.RestoreBallAndWhalePosition();
		} else {
			// Inner-corner flips push nothing; only the landing face is checked.
			ret = ret && CanPlayerSitAt(newface);
		}

		if(ret) {
		} else {
			// The transform is left posed at the target only on success; otherwise it returns to
			// the real data.
			UpdatePosition(parent.data);
			voxel.level.OnVolumeModified();
		}
		return ret;
	}

	public override void OnDestroy () {}
}
