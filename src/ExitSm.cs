/*
 * A static exit variant with no placement tags and no behaviour.
 */
using UnityEngine;
using Utility;

[Static]
public class ExitSm : EntityController {
    public override void OnCreate(object param) {
        
    }

    public override void Tick() {

    }

    public override void UpdateLogic() {

    }

    public override void OnDestroy() {

    }
}
