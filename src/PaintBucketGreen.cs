/*
 * A static face entity defined only by its tags. Its color is Green, which CanvasPiece ignores
 * just as it ignores Unpainted.
 */
using UnityEngine;
using Utility;

[Static]
[Insulates]
[Freezable]
[PaintBucketColor(PaintBucketColorAttribute.PaintColor.Green)]
[Layer(Position.Layer.face)]
[Location(Position.Location.face)]
[OccupiesWholeFace]
[Unplantable]
public class PaintBucketGreen : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
