/*
 * Runs a voxel puzzle level in a Unity scene. On Awake it wires up the sibling EntityManager and
 * LevelLoader. It switches the level between frozen and thawed states by adding or removing volume
 * points under freezable entities, and it shows the win and fail messages through coroutines
 * started by name. Its largest job, GenerateCameraHints, fills level.camerahints with direction
 * vectors for each face from which that face can be seen; VisibleNormal raycasts test each
 * candidate, and blocked candidates fall back to the nearest visible random perturbation. Each
 * frame it ticks ResounderCoordinator, and each physics step it fades the player's tint depending
 * on whether the camera sees the player directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Utility;

[RequireComponent(typeof(EntityManager))]
public class Voxel : MonoBehaviour {
    
    /// <summary>
    /// Number of random directions sampled per TryAddPerturbationOfNormalAround call; each sample
    /// costs one VisibleNormal test, which casts one ray plus one per corner.
    /// </summary>
    private const int randomraycastcount = 1000;

    public Level level; //not user set
    [HideInInspector]public LevelLoader levelloader;
    [HideInInspector]public EntityManager entitymanager;

    public GameObject LevelCompleteText_Game;
    public GameObject LevelFailText_Game;


    public static bool IsInGameEditor()
    {
        return Application.loadedLevelName == "EditorScene";
    }

    void OnDrawGizmosSelected() {
    }

    void Awake() {

        // Done in Awake so the coordinator is initialised before this object's Update starts
        // calling Tick.
        ResounderCoordinator.Init(this);

        entitymanager = GetComponent<EntityManager>();
        // Only EntityManager is guaranteed by RequireComponent, so this lookup yields null when no
        // LevelLoader is attached.
        levelloader = GetComponent<LevelLoader>();
    }

    void Start() {
        
        Player.SetPlayerSpeed();
    }

    void SetColorProfile()//not used
    {

    }

    /// <summary>
    /// Unlike calling Freeze(true) directly, this overload also notifies RandomTrack.
    /// </summary>
    public void Freeze() {
        Freeze(true);
        RandomTrack.OnFreeze();
    }
    
    /// <summary>
    /// Creates the face's list on first use; normals are not deduplicated, so the same direction
    /// can be stored twice.
    /// </summary>
    void AddHintPoint(Face f, Vector3 normal)
    {
        if (!level.camerahints.ContainsKey(f))
            level.camerahints[f] = new List<Vector3>();
        level.camerahints[f].Add(normal);
    }
    /// <summary>
    /// Turns the hint about the face's own normal axis in quarter turns (0, 90, 180, 270 degrees),
    /// so a hint tilted toward one edge also yields tilts toward the other three. Each rotation is
    /// added only if visible, and that includes the unrotated one.
    /// </summary>
    public void AddHintPointPlusTryAddQuadrantRotations(Face f, Vector3 hintnormal)
    {

        Vector3 across = f.side.ToVector();
        Vector3[] possibleDirections = new Vector3[4];
        float dAngle = 90;

        for (int i = 0; i < possibleDirections.Length; i++)
        {
            Quaternion thisRot = Quaternion.AngleAxis(dAngle * i, across);
            possibleDirections[i] = thisRot * hintnormal;
        }

        foreach (Vector3 possibleNormal in possibleDirections)
        {
            if (VisibleNormal(f, possibleNormal))
            {
                AddHintPoint(f, possibleNormal);
            }
        }

    }
    /// <summary>
    /// Sums the face normal with the side normals of the faces reached across each edge direction.
    /// Example: with four edge directions, if one neighbour wraps to a +x side and the rest face
    /// up, the sum (1,4,0) normalizes to about (0.24,0.97,0). On flat ground the result is just the
    /// face normal.
    /// </summary>
    Vector3 GetCameraBalancedHintNormalForFace(Face f)
    {

        Vector3 ret = f.side.ToVector();
        foreach (Triple.Direction dir in f.EdgeDirections())
        {
            ret += level.Move(f, dir).side.ToVector();
        }
        ret.Normalize();
        return ret;

    }
    bool VisibleNormal(Face f, Vector3 normal)
    {

        // Anything on layer 8 within twice the camera's primary maximum zoom counts as blocking.
        float length = level.cameraconfig.maxzoom_primary * 2f;
        Vector3 fc = f.Center(VoxelRenderer.edgesize);
        int numhits = 0;
        // numhits counts rays that are NOT blocked.
        if (!Physics.Raycast(fc, normal, length, 1 << 8))
        {
            numhits++;
        }
        Pair<Triple.Direction>[] cornerdir = f.CornerDirections();
        foreach (var c in cornerdir)
        {
            // Start point is shifted by the corner's two direction vectors, halved and then
            // divided by 3. Example: (1,0,0)+(0,0,1) gives an offset of about (0.17,0,0.17) in
            // direction units, not scaled by edgesize.
            Vector3 extendedcenter = (c.x.ToVector() + c.y.ToVector()) / 2f;
            var randomness = extendedcenter / 3f;
            if (!Physics.Raycast(fc + randomness, normal, length, 1 << 8))
            {
                numhits++;
            }
        }
        // Needs at least four clear rays; with four corners, one of the five rays may be blocked.
        return numhits > 3;

    }
    /// <summary>
    /// Samples targetnormal*dist plus a random vector from the [-1,1] cube scaled by perturb, then
    /// normalizes it. Of the visible samples it keeps the one with the smallest angle to the target
    /// and adds it along with its quarter rotations. When no sample is visible it returns false and
    /// leaves the hints unchanged.
    /// </summary>
    bool TryAddPerturbationOfNormalAround(Face f, Vector3 targetnormal, float dist, float perturb)
    {
        bool foundsomething = false;
        Vector3 bestrandomnormal = Vector3.zero;
        // Larger than any Vector3.Angle result (at most 180), so the first visible sample is
        // always accepted.
        float bestrandomangle = 1000;
        for (int i = 0; i < randomraycastcount; i++)
        {
            Vector3 randomrangecueofnormalonplane = new Vector3(Random.Range(-1f, 1f),
                                                              Random.Range(-1f, 1f),
                                                              Random.Range(-1f, 1f));
            Vector3 randomnormal = (targetnormal * dist + randomrangecueofnormalonplane * perturb).normalized;
            if (VisibleNormal(f, randomnormal))
            {
                float randomangle = Vector3.Angle(randomnormal, targetnormal);
                if (randomangle < bestrandomangle)
                {
                    foundsomething = true;
                    bestrandomangle = randomangle;
                    bestrandomnormal = randomnormal;
                }
            }
        }
        if (foundsomething)
        {
            AddHintPointPlusTryAddQuadrantRotations(f, bestrandomnormal);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Rebuilds the dictionary from scratch in three passes. Pass one gives faces hole and balanced
    /// hints, pass two fills weak faces from same-side neighbours' hints, and pass three gives
    /// every remaining face its plain normal.
    /// </summary>
    public void GenerateCameraHints()
    {

        level.camerahints = new Dictionary<Face, List<Vector3>>();
        List<Face> faces = level.GetFaces();

        foreach (Face f in faces)
        {

            // Walks four tangential steps from f, carrying the direction across face changes with
            // ParallelTransport; coming back to f marks the loop the comment below describes.
            Triple.Direction[] tangentdirs = f.TangentDirections().ToArray();
            foreach (Triple.Direction tangentdir in tangentdirs)
            {
                Face tangface = level.Move(f, tangentdir);
                Triple.Direction nexttangentdir = tangentdir.ParallelTransport(f.side, tangface.side);
                // The walk only starts when the first neighbour has the same NormalVolume as f.
                if (!f.NormalVolume().Equals(tangface.NormalVolume()))
                {
                    continue;
                }
                Face upandacross = level.Move(tangface, nexttangentdir);
                Triple.Direction againnexttangentdir = nexttangentdir.ParallelTransport(tangface.side, upandacross.side);
                Face otheraside = level.Move(upandacross, againnexttangentdir);
                Triple.Direction lasttangentdir = againnexttangentdir.ParallelTransport(upandacross.side, otheraside.side);
                Face backtostart = level.Move(otheraside, lasttangentdir);

                if (f.Equals(backtostart))
                {                               // does homotopically equivalent to a closed hole in face f

                    // Rotations by 1 and 3 give the two opposite in-plane perpendiculars to the
                    // walk direction.
                    Triple.Direction holestomptwo = tangentdir.RotateAround(f.side, 1);                          //90 degrees to our backforth vector
                    Triple.Direction holestompfou = tangentdir.RotateAround(f.side, 3);
                    Triple.Direction[] holestomp = {
						holestomptwo, 
						holestompfou
					};

                    foreach (Triple.Direction holefillingdir in holestomp)
                    {

                        // Only the face normal is divided by 4, so the hint points mostly sideways
                        // with a slight lift. Example: side up and direction +x give (1,0.25,0).
                        Vector3 holefillingdirfillnormal = holefillingdir.ToVector() + f.side.ToVector() / 4f;
                        if (VisibleNormal(f, holefillingdirfillnormal))
                        {
                            AddHintPoint(f, holefillingdirfillnormal);
                        }
                        else
                        {
                            if (TryAddPerturbationOfNormalAround(f, holefillingdirfillnormal, 5, 1))
                            {
                                // Skips the log line once a perturbed hint was added.
                                continue;
                            }
                            Debug.Log("couldn't add visible hole");
                        }
                    }
                }


            }
            //always try to include the closest point on this face - might be redundant, but maybe sometimes helps to balance
            Vector3 closestpointonthisface = GetCameraBalancedHintNormalForFace(f);
            // The fallback chain for each face is balanced normal, then a perturbation of it, then
            // the skinny search, then the raw face normal.
            if (VisibleNormal(f, closestpointonthisface))
            {
                AddHintPoint(f, closestpointonthisface);
            }
            else
            {
                if (TryAddPerturbationOfNormalAround(f, closestpointonthisface, 5, 1))
                {
                    // A perturbed hint ends work on this face and moves on to the next one.
                    continue;
                }

                //also, add the skinny stuff, if we have a single empty point
                Vector3 fcenter = f.Center(VoxelRenderer.edgesize);
                bool skinnyrequired = false;
                // Looks 2 to 5 cells out along the face normal for an occupied point in front of
                // the face.
                for (int i = 2; i < 6; i++)
                {
                    Triple vecoffset = f.parent + f.side.ToTriple() * i;
                    if (level.HasPoint(vecoffset))
                    {

                        // Tries diamond rings of radius 1 and then 2 around that point, aiming
                        // hints at the empty cells beside it; the larger ring is used only if the
                        // smaller one gave nothing.
                        for (int j = 1; j < 3; j++)
                        {
                            bool foundone = false;
                            List<Triple> diamond = vecoffset.GetDiamondAround(j, f.side);
                            foreach (Triple t in diamond)
                            {
                                if (!level.HasPoint(t))
                                {
                                    // Direction from the face centre to the empty cell's world
                                    // position (grid coordinates times edgesize).
                                    Vector3 customhintnormal = (t.ToVector() * VoxelRenderer.edgesize - fcenter).normalized;
                                    if (VisibleNormal(f, customhintnormal))
                                    {
                                        AddHintPoint(f, customhintnormal);
                                        foundone = true;
                                        skinnyrequired = true;
                                    }
                                    else if (TryAddPerturbationOfNormalAround(f, customhintnormal, 5, 1))
                                    {
                                        foundone = true;
                                        skinnyrequired = true;
                                    }
                                }
                            }
                            if (foundone)
                            {
                                break;
                            }
                        }
                        // Only the first occupied cell is examined, whether or not a hint was
                        // found.
                        break;
                    }
                }
                if (skinnyrequired)
                {
                    continue;
                }
                // Last resort; it is still added only if visible.
                Vector3 slightlyBelow = f.side.ToVector();
                if (VisibleNormal(f, slightlyBelow))
                {
                    AddHintPoint(f, slightlyBelow);
                }
            }
        }
        foreach (Face f in faces)
        {

            // Pass two targets faces with no hints, or with one hint within 2 degrees of
            // straight-on.
            if (!level.camerahints.ContainsKey(f) || (level.camerahints[f].Count == 1 && Vector3.Angle(f.side.ToVector(), level.camerahints[f][0]) < 2))
            {
                List<Face> casideconstructions = level.GetFacesAround(f);
                List<Vector3> bestcasides = new List<Vector3>();
                bool faceisnonedge = false;
                foreach (Face caside in casideconstructions)
                {

                    // Only neighbours facing the same side and already holding hints contribute.
                    if (caside.side != f.side)
                    {
                        continue;
                    }
                    if (!level.camerahints.ContainsKey(caside))
                    {
                        continue;
                    }
                    // A neighbour with several hints makes the whole face skip this pass.
                    if (level.camerahints[caside].Count > 1)
                    {
                        faceisnonedge = true;
                        continue;
                    }
                    bestcasides.Add(level.camerahints[caside][0]);
                }
                if (faceisnonedge)
                {
                    continue;
                }
                if (casideconstructions.Count == 0 || bestcasides.Count == 0)
                {
                    continue;
                }
                // A single neighbour hint is averaged with the face normal. Example: (0.6,0.8,0)
                // and (0,1,0) give (0.3,0.9,0), which is stored without normalizing.
                if (bestcasides.Count == 1)
                {
                    bestcasides.Add(f.side.ToVector());
                }
                Vector3 sumnormal = Vector3.zero;
                foreach (Vector3 normal in bestcasides)
                {
                    sumnormal += normal;
                }
                Vector3 averagenormal = sumnormal / bestcasides.Count;
                if (VisibleNormal(f, averagenormal))
                {
                    AddHintPoint(f, averagenormal);
                }

            }
        }

        // Fallback hints are stored without a visibility check, so every face from GetFaces ends
        // with at least one entry.
        foreach (Face f in faces)
        {
            if (!level.camerahints.ContainsKey(f))
            {
                level.camerahints[f] = new List<Vector3>();
                level.camerahints[f].Add(f.side.ToVector());
            }
        }
    }
    public void Freeze(bool gohome) {

        if (gohome) {
            ResounderCoordinator.GoHome();
        }

        level.frozen = true;
        EntityManager em = GetComponent<EntityManager>();
        List<Triple> ignorepositions = new List<Triple>();
        // Collects cells under freezable entities sitting in a volume that holds no BallSlot
        // entity; cells holding a BallSlot stay empty.
        foreach (Entity e in em.entities)
        {
            if (Entity.IsFreezable(e.data.type))
            {
                if (e.data.position.location == Position.Location.volume)
                {
                    List<EntityData> entsinvoxel = level.GetEntsSittingInVolume(e.data.position.volume.location, typeof(BallSlot));
                    if (entsinvoxel.Count == 0)
                    {
                        ignorepositions.Add(e.data.position.NormalVolume().volume.location);
                    }
                }
            }
        }


        // The frozen entities' cells become solid level points before the EntityManager, level and
        // renderer are notified, in that order.
        level.AddPoints(ignorepositions);

        em.OnFreeze();
        level.OnVolumeModified();
        GetComponent<VoxelRenderer>().OnFreeze();
    }
    public void Thaw() {

        ResounderCoordinator.GoHome();
        level.frozen = false;
        EntityManager em = GetComponent<EntityManager>();
        List<Triple> recouppositions = new List<Triple>();


        // Collects every freezable entity's cell, without Freeze's volume and BallSlot checks.
        foreach (Entity e in em.entities)
        {
            if (Entity.IsFreezable(e.data.type))
            {
                recouppositions.Add(e.data.position.NormalVolume().volume.location);
            }
        }
        level.RemovePoints(recouppositions);
        em.OnThaw();

        level.OnVolumeModified();
        GetComponent<VoxelRenderer>().OnThaw();
        RandomTrack.OnThaw();
    }

    void Update()
    {
        ResounderCoordinator.Tick();
        //made execution order later for Voxel script than level interface, so state can be propagated instantly.
    }

    void FixedUpdate()
    {
        DrawTransPlayer();
    }

    void DrawTransPlayer()
    {
        // Returns early when there is no player or its entity is not spawned.
        EntityData player = level.GetPlayer();
        if (player == null || player.entity == null)
        {
            return;
        }

        GameObject p = player.entity.gameObject;
        
        Camera maincam = Camera.mainCamera;
        Ray ray = new Ray(maincam.transform.position, p.transform.position - maincam.transform.position);

        bool include = false;
        RaycastHit raycasthit;
        // The player counts as seen only if the first hit on layers 8, 9 or 14 within 1000 units
        // is the player's own transform.
        if (Physics.Raycast(ray, out raycasthit, 1000, 1 << 8 | 1 << 9 | 1 << 14))
        {
            if (raycasthit.transform == p.transform)
            {

                include = true;
            }
        }

        // Requires the player's renderer to have at least two materials.
        Material mat = p.renderer.materials[1];
        Color cur = mat.GetColor("_TintColor");
        Color target;
        if (include)
        {
            target = Color.black;
        }
        else
        {
            target = new Color(0.3f, 0.3f, 0.3f);
        }
        // Moves a fraction fixedDeltaTime*4 of the remaining gap each step. Example: a 0.02 step
        // closes 8% of the gap.
        cur = Color.Lerp(cur, target, Time.fixedDeltaTime * 4f);
        mat.SetColor("_TintColor", cur);
    }

    /// <summary>
    /// Stopping by name works because DoWin and DoFail start these coroutines with the string
    /// overload.
    /// </summary>
    public void stopsuccessfailcoroutines(){
        StopCoroutine("WaitFinish");
        StopCoroutine("WaitFail");
    }
    
    public static void ResetMessages(){
		// Finds the component through a GameObject named "Voxel", which must exist in the scene.
		Voxel voxel = GameObject.Find("Voxel").GetComponent<Voxel>();
        voxel.stopsuccessfailcoroutines();
        GameObject go = voxel.LevelCompleteText_Game;
        if(go != null){
            go.active = false;
            go.GetComponent<Animation>().Stop();
            // Resets to white with zero alpha, so the text is fully transparent.
            go.renderer.material.color = new Color(1,1,1,0);
        }
		Transform t = voxel.LevelFailText_Game.transform;
        for (int i = 0; i < t.childCount; i++) {
            GameObject gc = t.GetChild(i).gameObject;
            gc.active = false;
            gc.GetComponent<Animation>().Stop();
            // Fail-text children without a renderer skip the colour reset.
            if(gc.renderer != null){
                gc.renderer.material.color = new Color(1,1,1,0);
            }
        }
	}
	
    public void DoWin() {
        StartCoroutine("WaitFinish");
    }

    IEnumerator WaitFinish() {
		// Waits Player.fliptime before marking the orb completed and showing the text; DoWin
		// neither checks nor sets level.complete.
		yield return new WaitForSeconds(Player.fliptime);
        OrbManager.SetCompleted();
        GameObject go = LevelCompleteText_Game;
        go.active = true;
        go.GetComponent<Animation>().Play();
        
        SoundEffectManager.Play(SoundEffectManager.Sample.confirm);
	}

    public void DoFail() {
        // Guards so a fail fires only once and never after completion.
        if (level.complete || level.failed) {
            return;
        }
        level.failed = true;
        StartCoroutine("WaitFail");
    }

    public IEnumerator  WaitFail() {
		yield return new WaitForSeconds(Player.fliptime);
		// Finds the fail text as a named child of the main camera rather than through the
		// LevelFailText_Game field.
		GameObject go = Camera.main.transform.FindChild("LevelFailText_Game").gameObject;
		SoundEffectManager.PlayExact(SoundEffectManager.Sample.fall);
        for (int i = 0; i < go.transform.childCount; i++) {
            GameObject gc = go.transform.GetChild(i).gameObject;
            gc.active = true;
            Animation anim = gc.GetComponent<Animation>();
            if (anim != null) {
                anim.Play();
            }
        }
	}
}
