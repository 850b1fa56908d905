/*
 * A static face entity defined only by its tags. Its color is Black, the color for which
 * CanvasPiece writes true into its mask.
 */
using UnityEngine;
using Utility;

[PaintBucketColor(PaintBucketColorAttribute.PaintColor.Black)]
[Layer(Position.Layer.face)]
[Location(Position.Location.face)]
[OccupiesWholeFace]
[Static]
[Freezable]
[Insulates]
[Unplantable]
public class PaintBucketBlack : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
