/*
 * A static face entity defined only by its tags. Its color is Unpainted, the color for which
 * CanvasPiece leaves its mask unchanged.
 */
using UnityEngine;
using Utility;

[Static]
[Unplantable]
[Insulates]
[Freezable]
[PaintBucketColor(PaintBucketColorAttribute.PaintColor.Unpainted)]
[Layer(Position.Layer.face)]
[Location(Position.Location.face)]
[OccupiesWholeFace]
public class PaintBucketClean : EntityController {
    public override void OnCreate(object param) {

    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
