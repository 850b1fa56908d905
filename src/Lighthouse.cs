/*
 * Tagged Obsolete, with empty callbacks; this entity only declares whole-face placement on the
 * ground layer.
 */
using UnityEngine;
using System;
using Utility;

[OccupiesWholeFace]
[Obsolete]
[Location(Position.Location.face)]
[Layer(Position.Layer.ground)]
public class Lighthouse : EntityController {
    public override void OnCreate(object param) {
        
    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
