/*
 * A static, whole-face exit marker with no behaviour of its own.
 */
using UnityEngine;
using Utility;

[OccupiesWholeFace]
[Static]
public class Exit : EntityController {
    public override void OnCreate(object param) {
        
    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
