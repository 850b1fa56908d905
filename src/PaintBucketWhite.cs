/*
 * A static face entity defined only by its tags. Its color is White, the color for which
 * CanvasPiece writes false into its mask.
 */
using UnityEngine;
using Utility;

[Insulates]
[Static]
[OccupiesWholeFace]
[Location(Position.Location.face)]
[Layer(Position.Layer.face)]
[PaintBucketColor(PaintBucketColorAttribute.PaintColor.White)]
[Freezable]
[Unplantable]
public class PaintBucketWhite : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
