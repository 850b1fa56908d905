/*
 * This face trigger toggles the frozen state when the player ends a move on its face. It only sets
 * EntityManager.dothaw or dofreeze; whatever reads those flags performs the actual switch.
 */
using UnityEngine;
using Utility;

[Layer(Position.Layer.face)]
[Static]
[OccupiesWholeFace]
[Location(Position.Location.face)]
[Insulates]
[Unplantable]
public class FreezeTrigger : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void OnPlayerMoveFinished(Face oldface, Face newface) {
        // The trigger is skipped when exactly one Resounder sits on the face; zero or two or more
        // still fire it.
        if (newface.Equals(data.position.face)&&level.GetEntsSittingOnFaceOfType(newface, typeof(Resounder)).Count!=1) {
            if (voxel.level.frozen) {
                EntityManager.dothaw = true;
            } else {
                EntityManager.dofreeze = true;
            }
        }
    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
