/*
 * A face tile that the player paints by ending a move on it. It copies the set cells of the
 * player's paper mask into its own mask, then rebuilds its mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

[Location(Position.Location.face)]
[OccupiesWholeFace]
[Layer(Position.Layer.face)]
public class CanvasPiece : EntityController {
    GameObject child;
    public override void OnCreate(object param) {
        child = parent.gameObject.transform.GetChild(0).gameObject;
        child.GetComponent<MeshFilter>().sharedMesh = null; // prevent flickering while paper is regenerating
		RegenPiece();
    }

    public override void Tick() {

    }

    /// <summary>
    /// Nothing happens while the level is frozen. The code assumes at least one Player entity
    /// exists (players[0]).
    /// </summary>
    public override void OnPlayerMoveFinished(Face oldface, Face newface) {
        if (newface.Equals(data.position.face)) {
            // crude disabling lol
            if (level.frozen) { return; }
            List<EntityData> players = voxel.level.GetEntsOfType(typeof(Player));
            Player player = (Player)players[0].entity.controller;
            PaintBucketColorAttribute.PaintColor paintcolor = player.DownFacingColor();
            // Unpainted and Green leave the tile unchanged. Black writes true, and any other
            // color, such as White, writes false.
            if (paintcolor==PaintBucketColorAttribute.PaintColor.Unpainted||paintcolor==PaintBucketColorAttribute.PaintColor.Green) { return; }
            bool newval = paintcolor == PaintBucketColorAttribute.PaintColor.Black;
            // Each grid cell is mapped into the player's sheet and into this piece's sheet, so the
            // two masks line up. Only cells set in the player's mask are written; the rest keep
            // their old values.
            for (int i = 0; i < VoxelRenderer.segments; i++) {
                for (int j = 0; j < VoxelRenderer.segments; j++) {
                    Pair<int> source = Player.GridCoordToSheetCoord(newface, new Pair<int>(i, j), player.Parent.data);
                    Pair<int> dest = Player.GridCoordToSheetCoord(newface, new Pair<int>(i, j), Parent.data);
                    if (player.Parent.data.paper.papermask[source.x, source.y]) {
                        this.data.paper.papermask[dest.x, dest.y] = newval;
                    }
                }
            }
            RegenPiece();
        }
    }

    void RegenPiece() {
        // The mesh is rebuilt with Black passed for both colors.
        parent.data.paper.GenerateMesh(parent.gameObject.transform.GetChild(0).gameObject, PaintBucketColorAttribute.PaintColor.Black, PaintBucketColorAttribute.PaintColor.Black);
    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
