/*
 * Lets a designer edit voxel levels inside the running Unity editor; in a player build it removes
 * itself in Start. Each frame while editmode is on, Update polls the keyboard shortcuts, moves any
 * pending line or plane extent to follow the cursor, then raycasts the mouse. A left click adds
 * geometry or spawns the entity for the selected EditMode, and a right click removes a cube or an
 * entity. Line and plane edits start on mouse down, are previewed by OnDrawGizmos, and are applied
 * on mouse up. Each geometry change goes through PostEditRegenMesh, and one OnVolumeModified call
 * ends the frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Utility;

/// <summary>
/// Start fetches Voxel, VoxelRenderer and EntityManager from this object, and loading and the N key
/// use LevelLoader, so these attributes make Unity add them alongside this component.
/// </summary>
[RequireComponent(typeof(Voxel))]
[RequireComponent(typeof(VoxelRenderer))]
[RequireComponent(typeof(EntityManager))]
[RequireComponent(typeof(LevelLoader))]
public class VoxelEditor: MonoBehaviour
{
    Voxel voxel;
    VoxelRenderer voxelrenderer;
    EntityManager entitymanager;
    /// <summary>
    /// Button images for the camera-mode grid in OnGUI; button i selects CameraConfig.CameraMode
    /// value i.
    /// </summary>
    public Texture[] camerabuttons;
    /// <summary>
    /// Button i selects EditMode value i, so this array has to follow the EditMode declaration
    /// order.
    /// </summary>
    public Texture[] editorbuttons;
    /// <summary>
    /// Paint swatches; the selected index is stored in paintcolor and written as the face tile
    /// value.
    /// </summary>
    public Texture[] paintbuttons;
    /// <summary>
    /// Tile value painted in facepaint mode; it starts at 0, the first swatch.
    /// </summary>
    int paintcolor;
    /// <summary>
    /// Order matters: OnGUI casts grid indices to this enum, and number keys pick values by
    /// position. Update's default branch loads a type whose name matches the value name
    /// case-insensitively, so entity values must be named like their classes.
    /// </summary>
    enum EditMode{cube, line, plane, sentry, spawn, exit, exitsm, smwall, wall, bigwall, bigwallglass, resoundermanager,
         whale, paintbucketwhite, paintbucketblack, paintbucketgreen, paintbucketclean, canvaspiece, ball, freezetrigger,
         ballslot, facepaint, help, lighthouse}
    EditMode editormode = EditMode.cube;
    /// <summary>
    /// Face a line or plane edit started from; only meaningful while addingmode is AddingLine or
    /// AddingPlane.
    /// </summary>
    Face addingfrom;
    /// <summary>
    /// Signed number of cells along addingfrom.side, re-chosen each frame from offsets -10..9.
    /// </summary>
    int addingsections;
    /// <summary>
    /// Signed extent along the face's two tangent directions for a plane edit, each in -100..99.
    /// </summary>
    Pair<int> adding_planesections;
    /// <summary>
    /// AddingLine and AddingPlane last from mouse down to mouse up. AddingCanvas is set whenever
    /// canvaspiece is selected and is read only by the gizmo preview.
    /// </summary>
    enum AddingMode{AddingCanvas, AddingLine, AddingPlane, AddingNone}
    AddingMode addingmode = AddingMode.AddingNone;
    public GameObject entityprefab;
    public GameObject entryprefab;
    public GameObject exitprefab;
    private Camera cam;
    /// <summary>
    /// Marker placed on the face point under the mouse; it is hidden on frames where geometry
    /// changed.
    /// </summary>
    public GameObject selectionsphere;

    public GameObject levelnametext;
    /// <summary>
    /// Base name of the level file; it can be changed by the GUI text field and by the T, Y, comma
    /// and period keys, and Start overrides it from player prefs.
    /// </summary>
    public string levelname = "default";
    /// <summary>
    /// Lines of the form "levelname fogdensity", used by the Q key to batch-update saved levels.
    /// </summary>
    public TextAsset fogcorrespondance;

    /// <summary>
    /// Static so other scripts can check whether editing is active; Tab toggles it, and outside the
    /// editor it is forced to false.
    /// </summary>
    public static bool editmode = true;

    /// <summary>
    /// Gizmo colours for previews: white for adding, red while shift is held, because releasing
    /// with shift removes instead.
    /// </summary>
    static readonly Color WireframeColor = Color.white;
    static readonly Color WireframeColorRemove = Color.red;

    void Start()
    {
        // Outside the Unity editor the marker sphere and this component are destroyed, so none of
        // the editing code runs in a player build.
        if(!Application.isEditor)
        {
            editmode = false;
            Destroy(selectionsphere);
            Destroy(this);
            return;
        }
        editmode = true;

        voxel = GetComponent<Voxel>();
        voxelrenderer = GetComponent<VoxelRenderer>();
        entitymanager = GetComponent<EntityManager>();
        cam = Camera.mainCamera;

        // A non-empty "targetlevel" player pref replaces the inspector levelname; the level itself
        // is not loaded here.
        string targetlevel = PlayerPrefs.GetString("targetlevel", string.Empty);
        if (targetlevel != string.Empty)
        {
            levelname = targetlevel;
        }
    }

    /// <summary>
    /// Stores the current main-camera pose as the level's starting camera before writing
    /// Assets/Resources/Levels/&lt;levelname&gt;.txt, so the saved level opens from this view.
    /// </summary>
    void SaveLevel()
    {
        Camera cam = Camera.mainCamera;
        voxel.level.cameraconfig.initcamerapos = cam.transform.position;
        voxel.level.cameraconfig.initcamerarot = cam.transform.rotation;
        voxel.levelloader.Save("Assets/Resources/Levels/"+levelname+".txt");
    }

    /// <summary>
    /// Applies the colour profile for levelname to the renderer on the object named Voxel before
    /// loading, so the loaded mesh uses that level's colours.
    /// </summary>
    void LoadLevel()
    {
        GameObject voxelObj = GameObject.Find("Voxel");
        VoxelRenderer voxelRendererObj = voxelObj.GetComponent<VoxelRenderer>();
        ColorProfileManager.SetColorProfile(levelname);
        voxelRendererObj.SetColorProfile();
        GetComponent<LevelLoader>().Load(levelname);
    }

    void OnGUI()
    {
        if(!editmode) return;
        
        GUILayout.BeginArea(new Rect(5,5,100,Screen.height));
        // The chosen grid index is cast straight to EditMode, with two buttons per row.
        editormode = (EditMode)GUILayout.SelectionGrid((int)editormode, editorbuttons, 2, 
            GUILayout.MaxHeight(Screen.height));
        GUILayout.EndArea();

		GUILayout.BeginArea(new Rect(Screen.width-55,5,50,Screen.height));
		CameraConfig.CameraMode newcameramode = (CameraConfig.CameraMode)GUILayout.SelectionGrid((int)voxel.level.cameraconfig.cameramode, camerabuttons, 1, 
			GUILayout.MaxHeight(Screen.height));
		// The camera mode is written only when the user picks a different button.
		if(newcameramode != voxel.level.cameraconfig.cameramode)
		{
			voxel.level.cameraconfig.cameramode = newcameramode;
		}
		GUILayout.EndArea();

        // Swatches are shown only in facepaint mode; paintcolor keeps its value while they are
        // hidden.
        if(editormode == EditMode.facepaint)
        {
			GUILayout.BeginArea(new Rect(110,20,120,20));
			paintcolor = GUILayout.SelectionGrid(paintcolor, paintbuttons, 4, GUILayout.MaxHeight(20));
            GUILayout.EndArea();
        }

        GUI.color = Color.white;
        // The text field caps the name at 25 characters.
        levelname = GUI.TextField(new Rect(110,0,200,20), levelname, 25);
    }
        
    /// <summary>
    /// Draws scene-view previews of the pending edit from addingmode, which Update and
    /// AddingLinePlaneCanvas set.
    /// </summary>
    void OnDrawGizmos()
    {
        switch(addingmode)
        {
        case AddingMode.AddingLine:
            {
                int min, max;
                // The drawn cells run outward from the start cube: sections 3 gives offsets 1..3,
                // sections -2 gives -2..-1, and 0 draws only offset 0, the start cube itself.
                if(addingsections > 0){
                    min = 1;
                    max = addingsections;
                }else if(addingsections < 0){
                    min = addingsections;
                    max = -1;
                }else{
                    min = max = 0;
                }
                Triple pos = addingfrom.parent;
                // Shift turns the preview red, matching the removal that happens when the mouse is
                // released with shift held.
                Gizmos.color = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 
                    WireframeColorRemove : WireframeColor;
                for (int i = min; i<=max; i++)
                {
                    Gizmos.DrawWireCube(pos.ToVector()*VoxelRenderer.edgesize + i*addingfrom.side.ToVector()*VoxelRenderer.edgesize,
                                        VoxelRenderer.edgesize*Vector3.one);
                }
            }
            break;
        case AddingMode.AddingPlane:
            {
                Vector3 offset = addingfrom.parent.ToVector();
                offset *= VoxelRenderer.edgesize;
                Pair<Vector3> tandirs = addingfrom.side.TangentVectors();
                // Each tangent axis spans from 0 to the chosen offset, so (-2, 3) draws i in -2..0
                // and j in 0..3, a 3×4 grid.
                int minx = Mathf.Min(0, adding_planesections.x);
                int maxx = Mathf.Max(0, adding_planesections.x);
                int miny = Mathf.Min(0, adding_planesections.y);
                int maxy = Mathf.Max(0, adding_planesections.y);
                Gizmos.color = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 
                    WireframeColorRemove : WireframeColor;
                for(int i = minx; i <= maxx; i++){
                    for(int j = miny; j <= maxy; j++){
                        Gizmos.DrawWireCube(offset + i*tandirs.x*VoxelRenderer.edgesize + j*tandirs.y*VoxelRenderer.edgesize,
                                            VoxelRenderer.edgesize*Vector3.one);
                    }
                }
            }
            break;
        // Previews the segments×segments block of faces that a canvas would cover around the face
        // under the mouse, outlining in red each face that blocks placement.
        case AddingMode.AddingCanvas:
            if(editormode != EditMode.canvaspiece) break;
            bool alreadyplaced = voxel.level.canvasManager.CanvasPlaced();
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            bool hashit = Physics.Raycast(ray, out hit, 100f);
            if(hashit){
                Voxel vox = hit.collider.GetComponent<Voxel>();
                if(vox != null){
                    Face f = VoxelRenderer.triangle_list[hit.triangleIndex];
                    Vector3 offset = f.parent.ToVector();
                    offset *= VoxelRenderer.edgesize;
                    Pair<Vector3> tandirs = f.side.TangentVectors();
                    // With segments 3, halfsegments is 1, so offsets run -1, 0, 1 (the upper bound
                    // is exclusive). With segments 4 they run -2..1, so the block always holds
                    // segments offsets per axis.
                    int halfsegments = VoxelRenderer.segments/2;
                    int minx = Mathf.Min(-halfsegments, VoxelRenderer.segments-halfsegments);
                    int maxx = Mathf.Max(-halfsegments, VoxelRenderer.segments-halfsegments);
                    int miny = Mathf.Min(-halfsegments, VoxelRenderer.segments-halfsegments);
                    int maxy = Mathf.Max(-halfsegments, VoxelRenderer.segments-halfsegments);
                    Pair<Triple.Direction> dirs = f.TangentDirections();
                    for(int i = minx; i < maxx; i++){
                        for(int j = miny; j < maxy; j++){
                            Face given = new Face(f.parent + i*dirs.x.ToTriple() + j*dirs.y.ToTriple(), f.side);
                            Gizmos.color = WireframeColor;
                            Gizmos.DrawWireCube(offset + i*tandirs.x*VoxelRenderer.edgesize + j*tandirs.y*VoxelRenderer.edgesize,
                                                VoxelRenderer.edgesize*Vector3.one);
                            // A face blocks placement if a canvas already exists, the level has no
                            // face there, or an entity sits on it; these are the same tests as
                            // CanPlaceCanvasAt.
                            bool CanPlaceAt = !alreadyplaced;
                            CanPlaceAt = CanPlaceAt && voxel.level.HasFace(given);
                            CanPlaceAt = CanPlaceAt && voxel.level.GetEntsSittingOnFace(given).Count == 0;
                            if(!CanPlaceAt){
                                Gizmos.color = Color.red;
                                Gizmos.DrawWireCube(offset + i*tandirs.x*VoxelRenderer.edgesize + j*tandirs.y*VoxelRenderer.edgesize,
                                                    0.9f*VoxelRenderer.edgesize*Vector3.one);
                                Gizmos.color = WireframeColor;
                            }
                        }
                    }
                }
            }
            break;
        }
    }

    /// <summary>
    /// Checks the same block that the gizmo previews; it returns true only when no canvas exists
    /// yet and every face in the block exists with no entity on it.
    /// </summary>
    bool CanPlaceCanvasAt(Face f)
    {
        if(voxel.level.canvasManager.CanvasPlaced()) return false;
        int halfsegments = VoxelRenderer.segments/2;
        int minx = Mathf.Min(-halfsegments, VoxelRenderer.segments-halfsegments);
        int maxx = Mathf.Max(-halfsegments, VoxelRenderer.segments-halfsegments);
        int miny = Mathf.Min(-halfsegments, VoxelRenderer.segments-halfsegments);
        int maxy = Mathf.Max(-halfsegments, VoxelRenderer.segments-halfsegments);
        Pair<Triple.Direction> dirs = f.TangentDirections();
        bool CanPlaceAt = true;
        for(int i = minx; i < maxx; i++){
            for(int j = miny; j < maxy; j++){
                Face given = new Face(f.parent + i*dirs.x.ToTriple() + j*dirs.y.ToTriple(), f.side);
                CanPlaceAt = CanPlaceAt && voxel.level.HasFace(given);
                CanPlaceAt = CanPlaceAt && voxel.level.GetEntsSittingOnFace(given).Count == 0;
            }
        }
        return CanPlaceAt;
    }

    /// <summary>
    /// The segment count sets the sub-face grid, so editable entities sitting at sub-face positions
    /// are destroyed. Entities that occupy a whole face are kept, and a Player reaching the second
    /// branch regenerates its paper instead.
    /// </summary>
    void DestroyEntitiesOnSegmentCountChange()
    {
        List<Entity> ents = entitymanager.entities;
        for(int i = ents.Count-1; i >= 0; i--){// iterating backwards since the ent list will be modified
            Entity ent = ents[i];
            if(!ent.data.position.occupywhole && !Entity.OccupiesWholeFace(ent.data.type) && Entity.CanEdit(ent.controller.GetType()))
            {
                entitymanager.DestroyEntity(ent);
            }else if(ent.data.type == typeof(Player)){
                (ent.controller as Player).RegenPaper();
            }
        }
    }

    /// <summary>
    /// Every geometry edit and the [ and ] keys route through here. In a frozen level the freezable
    /// entities' points are removed before GenerateMesh, so the rebuild runs on the level without
    /// them; Freeze runs afterwards on the new mesh.
    /// </summary>
    void PostEditRegenMesh()
    {
        if(voxel.level.frozen) // in case the mesh became non-convex
        {
            foreach(Entity e in entitymanager.entities)
            {
                if(Entity.IsFreezable(e.data.type)){
                    voxel.level.RemovePoint(e.data.position.NormalVolume().volume.location);
                }
            }
        }
        voxelrenderer.GenerateMesh(voxel.level);
        if(voxel.level.frozen)// unfreeze/refreeze all ents
        {
            voxel.Freeze();
        }
    }

    /// <summary>
    /// Polls the keyboard shortcuts once per frame from Update, so it only runs while editmode is
    /// true.
    /// </summary>
    void EditorInput()
    {
        // Keys 1 to 9 pick cube through wall (values 0..8) and 0 picks bigwall, the tenth value.
        // GetKey reselects the mode on every frame the key is held.
        for(int i=0; i<=9; i++)
        {
            if(Input.GetKey(i.ToString()))
            {
                if(i != 0)
                    editormode = (EditMode) i-1;
                else editormode = EditMode.bigwall;
            }
        }
        if(Input.GetKeyDown(KeyCode.H))
        {
            voxel.GenerateCameraHints();
        }
        // T steps back one level in LevelAccessManager's order, or with left shift jumps to the
        // first level; left alt is passed through as the manager's flag.
        if(Input.GetKeyDown(KeyCode.T))
        {
            if(Input.GetKey(KeyCode.LeftShift)){
                levelname = LevelAccessManager.GetFirst(Input.GetKey(KeyCode.LeftAlt));
                LoadLevel();
                levelnametext.GetComponent<TextMesh>().text = levelname;
            }else{
                levelname = LevelAccessManager.GetPrevious(levelname, Input.GetKey(KeyCode.LeftAlt));
                LoadLevel();
                levelnametext.GetComponent<TextMesh>().text = levelname;
            }
        }
        if(Input.GetKeyDown(KeyCode.Y))
        {
            levelname = LevelAccessManager.GetNext(levelname, Input.GetKey(KeyCode.LeftAlt));
            LoadLevel();
            // Y looks the label up by name and skips it when the object is missing, unlike T,
            // which uses the levelnametext field.
            GameObject levelnametext = GameObject.Find("levelnametext");
            if(levelnametext != null){
                levelnametext.GetComponent<TextMesh>().text = levelname;
            }
        }
        if(Input.GetKeyDown(KeyCode.Q))
        {
            // For each "name density" line, this loads that level, sets its fogdensity and saves
            // it back, and skips names that LevelAccessManager does not list. Lines without
            // exactly two tokens are ignored. levelname is left at the last two-token line's name,
            // and a non-numeric density makes float.Parse throw.
            string[] levelfogdensity_pairs = fogcorrespondance.text.Split(new char[]{'\n'});
            foreach(string levelfogdensity_pair in levelfogdensity_pairs)
            {
                string[] levelfogdensity = levelfogdensity_pair.Split(new char[]{' ', '\t'}, System.StringSplitOptions.RemoveEmptyEntries);
                if(levelfogdensity.Length == 2)
                {
                    levelname = levelfogdensity[0].Trim();
                    float fogdensity = float.Parse(levelfogdensity[1]);
                    if(LevelAccessManager.Get().Levels.IndexOf(levelname) == -1)
                    {
                        Debug.Log("level not found "+levelname);
                        continue;
                    }
                    voxel.levelloader.Load(levelname);
                    Debug.Log("setting fog density to"+fogdensity);
                    voxel.level.fogdensity = fogdensity;
                    Debug.Log(levelfogdensity[0].Trim()+" "+levelfogdensity[1].Trim());
                    voxel.levelloader.Save("Assets/Resources/Levels/"+levelname+".txt");
                }
            }
        }
        if(Input.GetKeyDown(KeyCode.M))
        {
            // Stores a random track name in the level so it is saved with it, and plays it.
            voxel.level.musicname = RandomTrack.RandomMusic();
            RandomTrack.Play(voxel.level.musicname);
        }
        if(Input.GetKeyDown(KeyCode.S))
        {
            // The live RenderSettings fog density is copied into the level before saving.
            voxel.level.pcfogdensity = RenderSettings.fogDensity;
            SaveLevel();
        }
        if(Input.GetKeyDown(KeyCode.L))
        {
            LoadLevel();
        }
        if(Input.GetKeyDown(KeyCode.N))
        {
            GetComponent<LevelLoader>().LoadBlank();
        }
        if(Input.GetKeyDown("["))
        {
            // The global segment count never drops below 1; after any change, sub-face entities
            // are dropped and the mesh is rebuilt because positions depend on the grid.
            VoxelRenderer.segments = Mathf.Max(1, VoxelRenderer.segments-1);
            DestroyEntitiesOnSegmentCountChange();
            PostEditRegenMesh();
        }
        if(Input.GetKeyDown("]"))
        {
            VoxelRenderer.segments ++;
            DestroyEntitiesOnSegmentCountChange();
            PostEditRegenMesh();
        }
        if(Input.GetKeyDown(","))
        {
            // Comma and period step a trailing number in levelname, for example "cave3" to "cave2"
            // or "cave4"; nothing is loaded.
            TryDecrementLevelName();
        }
        if(Input.GetKeyDown("."))
        {
            TryIncrementLevelName();
        }
        if(Input.GetKeyDown(KeyCode.C))
        {
            // C cycles camera modes, wrapping from the last enum value back to the first through
            // the remainder by the value count.
            int num = (int)voxel.level.cameraconfig.cameramode + 1;
            int numCameraModes = System.Enum.GetValues(typeof(CameraConfig.CameraMode)).Length;
            num = num % numCameraModes;
            voxel.level.cameraconfig.cameramode = (CameraConfig.CameraMode)num;
        }
    }

    /// <summary>
    /// Scans backwards while characters are digits, so "level12" gives 12, "level" gives -1 and
    /// "a007" gives 7. A digit run too long for an int makes int.Parse throw.
    /// </summary>
    static int ExtractNumber(string s)
    {
        string numbers = string.Empty;
        for(int i = s.Length-1; i >= 0; i--)
        {
            char c = s[i];
            if(char.IsDigit(c)){
                numbers = c.ToString()+numbers;
            }else{
                break;
            }
        }
        if(numbers == string.Empty) return -1;
        return int.Parse(numbers);
    }

    void TryDecrementLevelName()
    {
        levelname = levelname.Trim();
        int num = ExtractNumber(levelname);
        // A name ending in 0 is left unchanged, and a name with no trailing number gets "1"
        // appended. TrimEnd strips every trailing digit, so "a007" becomes "a6".
        if(num == 0) return;
        if(num > 0){
            string numless = levelname.TrimEnd("0123456789".ToCharArray());
            levelname = numless + (num-1).ToString();
        }else{
            levelname = levelname + "1";
        }
    }

    void TryIncrementLevelName()
    {
        levelname = levelname.Trim();
        int num = ExtractNumber(levelname);
        // "x9" becomes "x10"; a name without trailing digits gets "1", the same as when
        // decrementing.
        if(num >= 0){
            string numless = levelname.TrimEnd("0123456789".ToCharArray());
            levelname = numless + (num+1).ToString();
        }else{
            levelname = levelname + "1";
        }
    }

    /// <summary>
    /// Runs every frame after EditorInput and sets the pending extent to the cell nearest the mouse
    /// ray, so the gizmo preview and the mouse-up commit follow the cursor.
    /// </summary>
    void AddingLinePlaneCanvas()
    {
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        switch(addingmode)
        {
        case AddingMode.AddingLine:
            {
                // Tries offsets -10..9 along the face normal and keeps the cell centre nearest the
                // 1000-unit ray segment. The 100 start means cells farther than that leave the
                // extent at 0, and strict < keeps the lower offset on ties.
                float minlinedist = 100f;
                int minlinesecs = 0;
                for(int i = -10; i < 10; i++){
                    Vector3 pos = addingfrom.parent.ToVector()*VoxelRenderer.edgesize + i*addingfrom.side.ToVector()*VoxelRenderer.edgesize;
                    float dist = pos.PointSegmentDistance(ray.origin, ray.origin + 1000f*ray.direction);
                    if(dist < minlinedist){
                        minlinedist = dist;
                        minlinesecs = i;
                    }
                }
                addingsections = minlinesecs;
            }
            break;

        case AddingMode.AddingPlane:
            {
                // Tests a 200×200 grid, 40,000 distance checks per frame, on the layer one cell
                // out along the face normal.
                float minplanedist = 100f;
                Pair<int> minplanesecs = new Pair<int>(0,0);
                Vector3 offset = addingfrom.parent.ToVector() + addingfrom.side.ToVector();
                offset *= VoxelRenderer.edgesize;
                Pair<Vector3> tandirs = addingfrom.side.TangentVectors();
                for(int i = -100; i < 100; i++){
                    for(int j = -100; j < 100; j++){
                        Vector3 pos = offset + i*tandirs.x*VoxelRenderer.edgesize + j*tandirs.y*VoxelRenderer.edgesize;
                        float dist = pos.PointSegmentDistance(ray.origin, ray.origin + 1000f*ray.direction);
                        if(dist < minplanedist){
                            minplanedist = dist;
                            minplanesecs = new Pair<int>(i, j);
                        }
                    }
                }
                adding_planesections = minplanesecs;
            }
            break;
        }
        // Selecting canvaspiece switches to AddingCanvas, which within this class only
        // OnDrawGizmos reads.
        if(editormode == EditMode.canvaspiece){
            addingmode = AddingMode.AddingCanvas;
        }
    }

    /// <summary>
    /// Lets later frames repeat an action under the cursor without a new click. Add and paint drags
    /// end when the left button is up, remove drags when the right button is up, and Paint also
    /// ends on leaving facepaint mode.
    /// </summary>
    enum DragModify {None, AddEntities, RemoveEntities, AddPoints, RemovePoints, Paint}
    DragModify dragmodify;

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab toggles editing; everything after the return is skipped while it is off.
            editmode = !editmode;
        }
        if(!editmode)return;

        EditorInput();
        AddingLinePlaneCanvas();
        
        // The flag is read, then cleared for the next frame, so a click counts as over GUI only if
        // something set it since the last Update.
        bool overGUI = ButtonSphere.OverGUIElement;
        ButtonSphere.OverGUIElement = false;
        
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // One raycast of up to 100 units decides the click target; on a miss, clicks do nothing.
        bool ishit = Physics.Raycast(ray, out hit, 100f);

        // Set when geometry changes this frame; it hides the selection sphere and triggers
        // OnVolumeModified at the end.
        bool modified = false;

        if(dragmodify == DragModify.AddEntities || dragmodify == DragModify.AddPoints){
            if(!Input.GetMouseButton(0)) dragmodify = DragModify.None;
        }
        if(dragmodify == DragModify.RemoveEntities || dragmodify == DragModify.RemovePoints){
            if(!Input.GetMouseButton(1)) dragmodify = DragModify.None;
        }
        if(dragmodify == DragModify.Paint)
        {
            if(editormode != EditMode.facepaint || !Input.GetMouseButton(0)){
                dragmodify = DragModify.None;
            }
        }

        // Runs on a fresh left click that is not over the GUI, or on every frame while an add or
        // paint drag is active.
        if(dragmodify == DragModify.AddPoints || dragmodify == DragModify.AddEntities || dragmodify == DragModify.Paint
            || Input.GetMouseButtonDown(0) && !overGUI)
        {
            if(ishit)
            {
                Voxel vox = hit.collider.GetComponent<Voxel>();
                Entity ent = hit.collider.GetComponent<Entity>();

                if(vox != null)
                {
                    // The triangle index maps back to a voxel Face through the renderer's triangle
                    // list, and the hit UVs give the sub-face cell that becomes the Position used
                    // for entity checks.
                    Face f = VoxelRenderer.triangle_list[hit.triangleIndex];
                    Pair<int> faceuvs = Level.UVsToFaceCoords(hit);
                    Position position = f.FaceCoordToPosition(faceuvs, voxel);
                    EntityData entityOccupying = voxel.level.Editor_GetEntOccupying(position);
                    // A cell that already holds an entity blocks every mode except facepaint.
                    if(editormode == EditMode.facepaint || entityOccupying == null)
                    {
                    switch(editormode)
                    {
                        
                    case EditMode.cube:
                        // Adds the cube across the clicked face only if no entity sits on the
                        // faces around it; caps lock or shift keeps adding while the mouse is
                        // dragged.
                        if(voxel.level.GetEntsAtFacesAround(f).Count == 0){
                            Triple parent = f.parent;
                            Triple pos = parent.Move(f.side);
                            voxel.level.AddPoint(pos);
                            PostEditRegenMesh();
                            modified = true;
                            if(Input.GetKey(KeyCode.CapsLock) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
                                dragmodify = DragModify.AddPoints;
                            }
                        }
                        break;

                    case EditMode.line:
                        // Line and plane only record the start face here; AddingLinePlaneCanvas
                        // tracks the extent, and mouse up applies it.
                        if(voxel.level.GetEntsAtFacesAround(f).Count == 0){
                            addingmode = AddingMode.AddingLine;
                            addingfrom = f;
                            addingsections = 0;
                        }
                        break;

                    case EditMode.plane:
                        if(voxel.level.GetEntsAtFacesAround(f).Count == 0){
                            addingmode = AddingMode.AddingPlane;
                            addingfrom = f;
                            adding_planesections = new Pair<int>(0,0);
                        }
                        break;

                    case EditMode.canvaspiece:
                        // The type is looked up by the enum name, case-insensitively, and the
                        // lookup throws if no such type exists.
                        System.Type canvastype = System.Type.GetType(editormode.ToString(),true,true);
                        if(CanPlaceCanvasAt(f)){
                            int halfsegments = VoxelRenderer.segments/2;
                            int minx = Mathf.Min(-halfsegments, VoxelRenderer.segments-halfsegments);
                            int maxx = Mathf.Max(-halfsegments, VoxelRenderer.segments-halfsegments);
                            int miny = Mathf.Min(-halfsegments, VoxelRenderer.segments-halfsegments);
                            int maxy = Mathf.Max(-halfsegments, VoxelRenderer.segments-halfsegments);
                            Pair<Triple.Direction> dirs = f.TangentDirections();
                            for(int i = minx; i < maxx; i++){
                                for(int j = miny; j < maxy; j++){
                                    Face given = new Face(f.parent + i*dirs.x.ToTriple() + j*dirs.y.ToTriple(), f.side);
                                    Entity canvas = entitymanager.TrySpawnEntityAt(new Position(given), canvastype);
                                    // Each piece stores its cell as "x,y" counted from the block
                                    // corner; with segments 3 the pieces get "0,0" through "2,2".
                                    canvas.data.otherdata = (i-minx).ToString()+","+(j-miny).ToString();
                                }
                            }
                        }
                        break;

                    case EditMode.facepaint:
                        // Paint keeps dragmodify set, so holding the button paints each face
                        // passed over. If the clicked face differs, shift repaints every face in
                        // the level. Only the visual mesh is rebuilt.
                        dragmodify = DragModify.Paint;
                        int prevval = voxel.level.GetFaceTile(f);
                        if(prevval != paintcolor)
                        {
                            if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                            {
                                foreach(Face fc in voxel.level.GetFaces())
                                {
                                    voxel.level.SetFaceTile(fc, paintcolor);
                                }
                            }
                            else
                            {
                                voxel.level.SetFaceTile(f, paintcolor);
                            }
                            voxelrenderer.GenerateVisualMesh(voxel.level);
                        }
                        break;

				    default:
                        // Every other mode attempts to spawn the class named like the mode at the
                        // clicked cell; whale and ball place one per click, and the rest keep
                        // placing while the button is held.
                        System.Type enttype = System.Type.GetType(editormode.ToString(),true,true);
				        entitymanager.TrySpawnEntityAt(position, enttype);
				        switch(editormode)
				        {
                        case EditMode.whale:
                        case EditMode.ball:
                            break;
                        default:
                            dragmodify = DragModify.AddEntities;
                            break;
                        }
				        break;
				    }
                    }
                }else if(ent != null)
                {
                    // Clicking an entity either starts painting or, when no drag is active, marks
                    // it as being dragged through its state.
                    if(editormode == EditMode.facepaint)
                        dragmodify = DragModify.Paint;
					else if(dragmodify == DragModify.None)
						ent.data.state = EntityData.State.dragging;
                }else{
                    Debug.LogError("click target of unknown type");
                }
            }
        }
        // Right click removes: on the voxel it deletes the clicked cube if no entity sits around
        // it, otherwise the editable entity at that exact cell; on an entity collider it deletes
        // the entity and keeps deleting entities while the button is held.
        if(dragmodify == DragModify.RemoveEntities || dragmodify == DragModify.RemovePoints || Input.GetMouseButtonDown(1) && !overGUI)
        {
            if(ishit)
            {
                Voxel vox = hit.collider.GetComponent<Voxel>();
                Entity ent = hit.collider.GetComponent<Entity>();
                // During a RemoveEntities drag, voxel hits are ignored, so only entities are
                // removed.
                if(vox && dragmodify != DragModify.RemoveEntities)
                {
                    Face f = VoxelRenderer.triangle_list[hit.triangleIndex];
                    Pair<int> faceuvs = Level.UVsToFaceCoords(hit);
                    Position position = f.FaceCoordToPosition(faceuvs, voxel);

                    if(voxel.level.GetEntsAtFacesAround(f.parent).Count == 0)
                    {
                        voxel.level.RemovePoint(f.parent);
                        PostEditRegenMesh();
                        modified = true;
                    }
                    else if(voxel.level.IsEntAtExactPosition(position))
                    {
                        EntityData ed = voxel.level.GetEntAtExact(position);
                        if(Entity.CanEdit(ed.entity.controller.GetType()))
                            entitymanager.DestroyEntity(ed);
                    }
                    // Shift or caps lock keeps removing cubes while the right button is held.
                    if(Input.GetKey(KeyCode.CapsLock) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
                        dragmodify = DragModify.RemovePoints;
                    }
                }
                else if(ent && Entity.CanEdit(ent.controller.GetType()))
                {
                    entitymanager.DestroyEntity(ent);
                    dragmodify = DragModify.RemoveEntities;
                }
            }
        }
        if(Input.GetMouseButtonUp(0))
        {
            // Releasing the left button commits a pending line or plane; shift at release, not at
            // press, chooses add or remove.
            switch(addingmode)
            {
            case AddingMode.AddingLine:
                addingmode = AddingMode.AddingNone;
                if(!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)){
                    voxel.level.AddLineSegment(addingfrom, addingsections);
                }else{
                    voxel.level.RemoveLineSegment(addingfrom, addingsections);
                }
                PostEditRegenMesh();
                modified = true;
                break;
            case AddingMode.AddingPlane:
                addingmode = AddingMode.AddingNone;
                if(!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)){
                    voxel.level.AddPlane(addingfrom, adding_planesections);
                }else{
                    voxel.level.RemovePlane(addingfrom, adding_planesections);
                }
                PostEditRegenMesh();
                modified = true;
                break;
            }
        }

        // The sphere is hidden unless a separate raycast against this voxel's own collider hits on
        // a frame with no geometry change; that raycast ignores all other colliders.
        selectionsphere.active = false;
        bool hitme = voxel.gameObject.collider.Raycast(ray, out hit, 100f);
        if(hitme && !modified)
        {
            Pair<int> faceuvs = Level.UVsToFaceCoords(hit);
            Face f = VoxelRenderer.triangle_list[hit.triangleIndex];
            selectionsphere.active = true;
            selectionsphere.transform.position = f.IntrinsicToWorld(VoxelRenderer.edgesize, VoxelRenderer.bordersize,
                                                                    VoxelRenderer.segments, faceuvs);
        }

        if(modified)
        {
            // Runs at most once per frame, after all of the frame's edits.
            voxel.level.OnVolumeModified();
        }
    }
}
